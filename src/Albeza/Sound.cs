/*
 * Starts sound nodes and keeps the volume of each sound layer. Play2DSound makes sure GameCore
 * exists, then creates a SoundNode, which adds itself to the list of live sounds.
 */
using System.Collections.Generic;
using UnityEngine;
using CalraRia;

namespace Albeza
{
    /// <summary>
    /// Plays 2D sounds; the volume of each layer is kept here (1 until set).
    /// </summary>
    public static class Sound
    {
        private static readonly Dictionary<SoundLayerType, float> _dictLayerVolumes = new Dictionary<SoundLayerType, float>();

        public static SoundNode Play2DSound(AudioClip p_clip, bool p_loop, float p_volume, SoundLayerType p_layer)
        {
            GameCore.Ensure();
            return new SoundNode(p_clip, p_loop, p_volume);
        }

        public static float GetLayerVolume(SoundLayerType p_layer)
        {
            // A layer that was never set reads as 1 and is not stored, so SetLayerVolume is the
            // only writer.
            return _dictLayerVolumes.TryGetValue(p_layer, out float __volume) ? __volume : 1f;
        }

        public static void SetLayerVolume(SoundLayerType p_layer, float p_volume)
        {
            _dictLayerVolumes[p_layer] = p_volume;
        }
    }
}
