/// <summary>
/// Phase of a trackpad or finger gesture, in the order a gesture goes through them.
/// </summary>
public enum GesturePhaseType
{
    ONFINGERDOWN,
    BEGIN,
    START,
    UPDATE,
    FINISH
}

public enum TrackpadGestureType
{
    DRAG,
    PINCH,
    TWIST
}
