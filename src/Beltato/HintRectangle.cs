/*
 * Text hint with a rectangular background: SetColor paints the image with the background color and
 * the label with the text color, and SetAlpha fades the hint through its CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// Class Id: HintRectangle
    /// </summary>

    public class HintRectangle : TextHint
    {
        public Image backgroundImage;

        public override void SetColor(HintManager.HintColorsStruct p_hintColor)
        {
            backgroundImage.color = p_hintColor.colorBackground;
            hintText.color = p_hintColor.colorText;
        }
        
        public override void SetAlpha(float p_alpha)
        {
            canvasGroup.alpha = p_alpha;
        }
    }
}
