/*
 * Audio source that can be paused and later resumed with UnPause.
 */
namespace Albeza.Utilities
{
    public interface IDefaultAudioSource
    {
        void Pause();
        void UnPause();
    }

}
