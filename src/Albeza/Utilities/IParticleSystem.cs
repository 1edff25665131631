/*
 * Particle system wrapper exposing the main module and bulk reading and writing of particles.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IParticleSystem
    {
        ParticleSystem.MainModule main { get; }

        int GetParticles(ParticleSystem.Particle[] p_particles);

        void SetParticles(ParticleSystem.Particle[] p_particles, int p_size);
    }
}
