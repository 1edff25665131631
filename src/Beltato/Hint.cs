using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// Class Id: Hint
    /// Base class for all type of hints, this governs the life cycle of a hint
    /// </summary>

    public class Hint : MonoBehaviour
    {
        // Main hint ID this is like a hint key
        [System.NonSerialized] public string id;

        // Timer used to dispose hints after a length of time
        [System.NonSerialized] public TimerNode timerNodule = null;

        // Tween service use to show or hide the hint
        [System.NonSerialized] public ITweenService showHideTweenService = null;

        // Tween service use to move the hint
        [System.NonSerialized] public ITweenService movementTweenService = null;


        // State of the Hint
        [System.NonSerialized]
        public HintManager.HintCommandState hintCommandState;
        
        // Type of Hint
        [System.NonSerialized]
        public HintManager.HintType hintType;

        // Global position
        [System.NonSerialized]
        public RectTransform rectTransform = null;

        // Canvas group
        [System.NonSerialized]
        public CanvasGroup canvasGroup = null;

        // Used to determine if this Hint will be destroyed once displayed
        [System.NonSerialized]
        public bool dontDestroy = false;

        protected virtual void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            canvasGroup = GetComponent<CanvasGroup>();
        }
        
        // Tells the Renderer how to build the highlight in this hint
        public virtual void SetColor(HintManager.HintColorsStruct p_hintColor)
        {

        }
            
        // Tells the Renderer how to alpha the highlight in this hint
        public virtual void SetAlpha(float p_alpha)
        {

        }

        // Tells the Renderer what to do in order to Enable, this varies depending on the hint
        public virtual void Enable(params object[] p_args)
        {
        }

        // Tells the Renderer what to do in order to Cancel a hint, this varies depending on the hint
        public virtual void Disable()
        {
        }
        
        /// <summary>
        /// Public virtual, so Unity calls it every frame for every hint, including subclasses that
        /// don't override it.
        /// </summary>
        public virtual void Update()
        {
        }
    }
}
