/*
 * Lifecycle states of a node: playing, paused or finished.
 */
namespace Albeza
{
    public enum NodeState
    {
        PLAYING,
        PAUSED,
        FINISHED
    }
}
