/*
 * Choices for receiving arguments: none, during Awake, or during Start.
 */
namespace Albeza
{
    public enum ReceiveArgsMethodType
    {
        NONE,
        AWAKE,
        START
    }
}
