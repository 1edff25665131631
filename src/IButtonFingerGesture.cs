using System;

/// <summary>
/// A finger-gesture button as its controllers see it: a click raised on finger up.
/// </summary>
public interface IButtonFingerGesture
{
    event Action<FingerUpEvent> onClick;
}
