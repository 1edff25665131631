/*
 * Circle-and-arrow hint that recolors its background image from the hint colors and fades as a
 * whole through its CanvasGroup alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    /// <summary>
    /// Class Id: HintCircleArrow
    /// </summary>

    public class HintCircleArrow : Hint
    {
        public Image backgroundImage;
        
        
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
