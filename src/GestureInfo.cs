/*
 * Carries per-gesture state: GestureInfo holds the hit target, phase and elapsed time, and
 * DragInfo adds screen and world positions for a drag.
 */
using UnityEngine;

public class DragInfo : GestureInfo {
    public Vector2 startScreenPosition;
    public Vector3 startWorldPosition;
    public Vector2 currentScreenPosition;
    public Vector3 currentWorldPosition;
    public Vector2 deltaScreenPosition;
    public Vector3 deltaWorldPosition;
    public Vector2 screenTotalMovement;
    public Vector3 worldTotalMovement;

    public Vector2 screenStartDistance {
        get {
            // Computed on each read, e.g. start (10,10) and current (40,30) give (30,20).
            return currentScreenPosition - startScreenPosition;
        }
    }

    public DragInfo() {
        phase = GesturePhaseType.BEGIN;
        _gestureType = TrackpadGestureType.DRAG;
    }
}

public class GestureInfo {
    public RaycastHit target;
    public GesturePhaseType phase;
    public float timeSinceStart;
    /// <summary>
    /// Set only by subclass constructors and exposed read-only through gestureType.
    /// </summary>
    protected TrackpadGestureType _gestureType;

    public TrackpadGestureType gestureType {
        get {
            return _gestureType;
        }
    }
}
