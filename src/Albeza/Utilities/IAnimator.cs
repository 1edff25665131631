using System;

namespace Albeza.Utilities
{
    /// <summary>
    /// Plays animator states by name and can report the last animation played and the length of a
    /// state.
    /// </summary>
    public interface IAnimator
    {
        string lastAnimationPlayed { get; }

        /// <summary>
        /// Faz o animator tocar um clipe da timeline de acordo com o nome informado
        /// </summary>
        /// <param name="p_animation">Nome da animação a tocar</param>
        void Play(string p_animation, Action p_callback = null);

        /// <summary>
        /// Torna o animator compativel com o parametro de velocidade da animação
        /// </summary>
        void CrossFade(string p_animation, float p_duration, Action p_callback = null);

        /// <summary>
        /// Retorna o tamanho total da animação referente a um estado
        /// </summary>
        /// <returns></returns>
        float GetAnimationLenght(string p_animation);

        /// <summary>
        /// Shows a single frame of the state at a normalized time, where 0 is the start of the clip
        /// and 1 its end.
        /// </summary>
        void ShowFrameInTime(string p_stateName, float p_normalizedTime);

        /// <summary>
        /// Reads the current time of the named animation.
        /// </summary>
        float GetCurrentAnimationTime(string p_animation);
    }
}
