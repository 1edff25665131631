using System;
using UnityEngine;

namespace Albeza
{
    /// <summary>
    /// One sound started by Sound.Play2DSound. Nothing is heard (there is no audio output), but the
    /// node keeps its state and volume, and a clip that does not loop finishes after its length,
    /// raising onFinishedPlaying.
    /// </summary>
    public class SoundNode : BaseSound
    {
        public Action onFinishedPlaying;

        public float volume;

        private readonly AudioClip _clip;
        private readonly bool _loop;
        private float _elapsed;

        internal SoundNode(AudioClip p_clip, bool p_loop, float p_volume)
        {
            _clip = p_clip;
            _loop = p_loop;
            volume = p_volume;
            _listSounds.Add(this);
        }

        internal static void UpdateNodes()
        {
            foreach (BaseSound __sound in _listSounds.ToArray())
            {
                (__sound as SoundNode)?.Update();
            }
        }

        private void Update()
        {
            if (state != NodeState.PLAYING || _loop)
            {
                return;
            }

            _elapsed += Time.deltaTime;
            if (_elapsed >= (_clip != null ? _clip.length : 0f))
            {
                Cancel();
                onFinishedPlaying?.Invoke();
            }
        }
    }
}
