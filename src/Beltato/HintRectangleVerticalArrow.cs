/*
 * Text hint with a vertical arrow. SetColor paints the box and the arrow in the same background
 * color so they form one shape, and colors the text. SetAlpha fades everything through the
 * CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// Class Id: HintRectangleVerticalArrow
    /// Hint with a vertical arrow
    /// </summary>

    public class HintRectangleVerticalArrow : TextHint
    {
        public Image backgroundImage;
        
        public Image verticalArrowImage;

        public override void SetColor(HintManager.HintColorsStruct p_hintColor)
        {
            backgroundImage.color = p_hintColor.colorBackground;
            verticalArrowImage.color = p_hintColor.colorBackground;
            hintText.color = p_hintColor.colorText;
        }
        
        public override void SetAlpha(float p_alpha)
        {
            canvasGroup.alpha = p_alpha;
        }
    }
}
