// Stand-in for FingerGestures (the touch-gesture library whose other files, FingerDownEvent,
// FingerHoverEvent, GestureRecognizerDelegate and ScreenRaycaster, the game keeps here): the finger
// events. They live in src/, not stubs/, because they carry the game's ScreenRaycastData.
using UnityEngine;

public class FingerEvent
{
    /// <summary>The object under the finger, or null.</summary>
    public GameObject Selection { get; set; }

    /// <summary>The raycast that found Selection.</summary>
    public ScreenRaycastData Raycast { get; set; }
}

public class FingerUpEvent : FingerEvent
{
}
