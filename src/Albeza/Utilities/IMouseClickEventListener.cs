/*
 * Raises events for a mouse button going down, being held, and going up, with no arguments.
 */
using System;

namespace Albeza.Utilities
{
    public interface IMouseClickEventListener
    {
        event Action onButtonDown;
        event Action onButtonHold;
        event Action onButtonUp;
    }
}
