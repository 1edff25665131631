using System;

using UnityEngine;
using UnityEngine.UI;

namespace Albeza.Utilities
{
    /// <summary>
    /// p_badgeStartScale and p_badgeEndScale set the scale at the start and the end of the
    /// animation.
    /// </summary>
    public interface IImageTweenService
    {
        /// <summary>
        /// Cria uma animação de crescimento com o alpha de 1 e a cor da imagem oferecida
        /// A imagem começa em Zero (0) na localPosition adicionando o offset em p_targetOffset
        /// A animação de posição é intermediada pelo p_easeType e dura p_tweenDuration = 1.0F
        /// </summary>
        void TweenImage(Image p_image, float p_tweenDuration, Vector3 p_targetOffset, float p_badgeStartScale, float p_badgeEndScale, EaseType p_easeType, Action p_onFinish);
    }
}
