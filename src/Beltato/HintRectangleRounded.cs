/*
 * Rounded-corner text hint built from a center image and two corner images. SetColor paints all
 * three with the background color so the pieces read as one shape, and paints the text with the
 * text color. SetAlpha fades the whole hint.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// Class Id: HintRectangleRounded
    /// Hint with rounded corners
    /// </summary>

    public class HintRectangleRounded : TextHint
    {
        public Image backgroundImage;
        
        public Image leftCornerImage;
        
        public Image rightCornerImage;

        public override void SetColor(HintManager.HintColorsStruct p_hintColor)
        {
            backgroundImage.color = p_hintColor.colorBackground;
            leftCornerImage.color = p_hintColor.colorBackground;
            rightCornerImage.color = p_hintColor.colorBackground;
            
            hintText.color = p_hintColor.colorText;
        }
        
        public override void SetAlpha(float p_alpha)
        {
            canvasGroup.alpha = p_alpha;
        }
    }
}
