using System;

namespace Albeza.Utilities
{
    /// <summary>
    /// Plays one animation; the callback runs at the end.
    /// </summary>
    public interface ISingleAnimationPlayer
    {
        /// <summary>
        /// Inicia a animação, dispara Callback ao final
        /// </summary>
        /// <param name="p_callback"></param>
        void Play(Action p_callback = null);
    }
}
