/*
 * Tween loop modes: NONE, LOOP or PING_PONG, with NONE as the default value.
 */
namespace Albeza
{
    public enum TweenLoopType
    {
        NONE,
        LOOP,
        PING_PONG
    }
}
