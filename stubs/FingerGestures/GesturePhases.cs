// Stand-in for FingerGestures (the touch-gesture library whose event, gesture and raycaster files the
// game keeps in src/): the phases and states of gestures and hovers.
public enum ContinuousGesturePhase
{
    None,
    Started,
    Updated,
    Ended
}

public enum FingerHoverPhase
{
    None,
    Enter,
    Exit
}

public enum GestureRecognitionState
{
    Ready,
    Started,
    InProgress,
    Failed,
    Ended
}
