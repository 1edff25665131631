/// <summary>
/// Twist gesture state: per-update and cumulative rotation, starting in phase BEGIN.
/// </summary>
public class TwistInfo : GestureInfo {
    public float deltaRotation;
    public float currentRotation;
    public float rotationSinceStart;

    public TwistInfo() {
        phase = GesturePhaseType.BEGIN;
        _gestureType = TrackpadGestureType.TWIST;
    }

}
