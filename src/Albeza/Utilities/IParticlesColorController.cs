using UnityEngine;

namespace Albeza.Utilities
{
    /// <summary>
    /// The module start color affects new particles only; SetAliveParticlesStartColor changes the
    /// particles that already exist.
    /// </summary>
    public interface IParticlesColorController
    {
        Color GetModuleStartColor();

        /// <summary>
        /// Caso tenha alguma particula viva, modifica sua cor inicial
        /// </summary>
        /// <param name="p_value"></param>
        void SetAliveParticlesStartColor(Color p_value);

        void SetModuleStartColor(Color p_value);
    }
}
