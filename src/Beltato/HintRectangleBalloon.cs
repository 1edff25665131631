/*
 * Balloon text hint whose body and arrow are each a fill image over a border image. SetColor gives
 * both fills the background color, both borders the border color and the text its own color.
 * SetAlpha fades everything through the CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// Class Id: HintRectangleBalloon
    /// Hint with an arrow for balloon hints
    /// </summary>

    public class HintRectangleBalloon : TextHint
    {
        public Image backgroundImage;
        public Image backgroundBorderImage;
        
        public Image arrowImage;
        public Image arrowBorderImage;
        
        public override void SetAlpha(float p_alpha)
        {
            canvasGroup.alpha = p_alpha;
        }

        public override void SetColor(HintManager.HintColorsStruct p_hintColor)
        {
            backgroundImage.color = p_hintColor.colorBackground;
            backgroundBorderImage.color = p_hintColor.colorBackgroundBorder;
            
            arrowImage.color = p_hintColor.colorBackground;
            arrowBorderImage.color = p_hintColor.colorBackgroundBorder;
            
            hintText.color = p_hintColor.colorText;
        }
    }
}
