using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// Class Id: HintRectangleOutline
    /// Only shows the outline of a rectangle, used for drawing a highlight
    /// </summary>

    public class HintRectangleOutline : Hint
    {
        public Image backgroundImage;
        
        /// <summary>
        /// An outline has no text, so only the background colour is set.
        /// </summary>
        public override void SetColor(HintManager.HintColorsStruct p_hintColor)
        {
            backgroundImage.color = p_hintColor.colorBackground;
        }
        
        public override void SetAlpha(float p_alpha)
        {
            canvasGroup.alpha = p_alpha;
        }
    }
}
