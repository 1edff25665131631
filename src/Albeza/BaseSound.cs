using System.Collections.Generic;

namespace Albeza
{
    /// <summary>
    /// Base of the sound nodes; keeps every sound that is playing or paused so they can all be
    /// stopped at once.
    /// </summary>
    public abstract class BaseSound : BaseNode
    {
        protected static readonly List<BaseSound> _listSounds = new List<BaseSound>();

        /// <summary>
        /// Stops every sound; their onFinishedPlaying handlers do not run.
        /// </summary>
        public static void StopAllSounds()
        {
            foreach (BaseSound __sound in _listSounds.ToArray())
            {
                __sound.Cancel();
            }
        }

        public override void Cancel()
        {
            base.Cancel();
            _listSounds.Remove(this);
        }
    }
}
