// Stand-in for the Unity engine: UnityEngine.UI Selectable and Button, with ColorBlock and
// Navigation. A selectable keeps its state; a click on an interactable button calls onClick's listeners.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unity's ColorBlock also has a selected colour. This stub's ColorBlock has none, so no
    /// highlight for the selected state can be set or read here.
    /// </summary>
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = Color.white,
                    highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    pressedColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 1f),
                    disabledColor = new Color(0.7843137f, 0.7843137f, 0.7843137f, 0.5f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    [Serializable]
    public struct Navigation
    {
        public enum Mode
        {
            /// <summary>
            /// Unity's Navigation.Mode also has None, Horizontal, Vertical and Automatic; here only
            /// Explicit exists, with Unity's value of 4.
            /// </summary>
            Explicit = 4
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private Graphic m_TargetGraphic;

        public bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set { m_Colors = value; }
        }

        /// <summary>The graphic the selectable tints: as the editor does, the graphic on its own object.</summary>
        public Graphic targetGraphic
        {
            get
            {
                // Unity's getter returns whatever was assigned, which can be null. This getter
                // fills an unset target with the object's own Graphic, or adds a new Image when
                // the object has none.
                if (m_TargetGraphic == null)
                    m_TargetGraphic = GetComponent<Graphic>() ?? gameObject.AddComponent<Image>();
                return m_TargetGraphic;
            }
            set { m_TargetGraphic = value; }
        }

        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        /// <summary>Interactable, and no canvas group above it (up to one that ignores its parents) says otherwise.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
                return false;
            for (Transform __t = transform; __t != null; __t = __t.parent)
            {
                foreach (var __group in __t.GetComponents<CanvasGroup>())
                {
                    if (!__group.enabled)
                        continue;
                    if (!__group.interactable)
                        return false;
                    if (__group.ignoreParentGroups)
                        return true;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            EventSystem __system = EventSystem.current;
            if (__system == null || __system.alreadySelecting)
                return;
            __system.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Unity's Selectable ignores every button but the left one and also updates its
            // pressed state and tint. This stub selects on any pointer button and changes no tint.
            if (IsInteractable() && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        /// <summary>
        /// These empty handlers keep no pressed or selected state and start no colour transition,
        /// unlike Unity's.
        /// </summary>
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Unity's Button ignores clicks from any button but the left one. Here any pointer
            // button invokes the listeners.
            if (IsActive() && IsInteractable())
                m_OnClick.Invoke();
        }
    }
}
