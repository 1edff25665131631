// Stand-in for the Unity engine: animators, animation clips and particle systems. Nothing animates
// or emits: the game only names these types.
namespace UnityEngine
{
    public class Animator : Behaviour
    {
    }

    public class AnimationClip : Object
    {
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
        }

        public struct MainModule
        {
        }
    }
}
