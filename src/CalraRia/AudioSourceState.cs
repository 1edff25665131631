/*
 * Usage state of an audio source, either FREE or USED.
 */
namespace CalraRia
{
    public enum AudioSourceState
    {
        FREE,
        USED
    }
}
