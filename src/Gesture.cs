// Stand-in for FingerGestures (the touch-gesture library whose other files, FingerDownEvent,
// FingerHoverEvent, GestureRecognizerDelegate and ScreenRaycaster, the game keeps here): the gestures
// and the recognizers the game listens to. They live in src/, not stubs/, because they carry the
// game's ScreenRaycastData.
using System;
using UnityEngine;

public abstract class Gesture
{
    /// <summary>The object under the gesture, or null.</summary>
    public GameObject Selection { get; set; }

    /// <summary>The raycast that found Selection.</summary>
    public ScreenRaycastData Raycast { get; set; }

    /// <summary>Setting Ended ends the gesture early.</summary>
    public GestureRecognitionState State { get; set; }

    /// <summary>Screen position where the gesture began.</summary>
    public Vector2 StartPosition { get; set; }

    /// <summary>Screen position now.</summary>
    public Vector2 Position { get; set; }

    /// <summary>Seconds since the gesture began.</summary>
    public float ElapsedTime { get; set; }

    public FingerGestures.IFingerList Fingers { get; set; }
}

public abstract class ContinuousGesture : Gesture
{
    public ContinuousGesturePhase Phase { get; set; }
}

public class DragGesture : ContinuousGesture
{
    /// <summary>Screen distance moved since the gesture began.</summary>
    public Vector2 TotalMove { get; set; }

    /// <summary>Screen distance moved since the last update.</summary>
    public Vector2 DeltaMove { get; set; }
}

public class PinchGesture : ContinuousGesture
{
    /// <summary>Change of the gap between the two fingers since the last update.</summary>
    public float Delta { get; set; }
}

public class TwistGesture : ContinuousGesture
{
    /// <summary>Degrees turned since the gesture began.</summary>
    public float TotalRotation { get; set; }
}

public class TapGesture : Gesture
{
}

public class LongPressGesture : Gesture
{
}

/// <summary>Raises OnGesture for each update of a gesture of type T that it recognizes.</summary>
public abstract class GestureRecognizer<T> : MonoBehaviour where T : Gesture
{
    public event Action<T> OnGesture;
}

public class PinchRecognizer : GestureRecognizer<PinchGesture>
{
}

public class TwistRecognizer : GestureRecognizer<TwistGesture>
{
}
