// Stand-in for the Unity engine: audio sources, clips and the listener. Nothing is heard: they keep
// their settings.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }
}

namespace UnityEngine
{
    using UnityEngine.Audio;

    public enum AudioRolloffMode
    {
    }

    public class AudioClip : Object
    {
        /// <summary>Seconds the clip lasts; no clip is loaded, so none lasts any time.</summary>
        public float length
        {
            get { return 0f; }
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spread { get; set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public AudioMixerGroup outputAudioMixerGroup { get; set; }
        public int priority { get; set; } = 128;
        public bool spatialize { get; set; }
        public bool spatializePostEffects { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool playOnAwake { get; set; } = true;
        public float reverbZoneMix { get; set; } = 1f;

        public void Stop()
        {
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }
}
