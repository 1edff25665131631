/*
 * Holds per-update pinch measurements in screen and world space: per-step deltas, distances since
 * the start, current distances, and finger positions. It converts implicitly to
 * ScaleManager.InputData.
 */
using UnityEngine;
using Beltato;

public class PinchInfo : GestureInfo {

	#region Variables

	public float deltaScreenFingerDistance;
	public float deltaWorldFingerDistance;

	public float deltaScreenFingerDistanceX;
	public float deltaScreenFingerDistanceY;
	public float screenFingerCurrentDistanceX;
	public float screenFingerCurrentDistanceY;

	public float screenFingerDistanceSinceStart;
	public float worldFingerDistanceSinceStart;

	public float screenFingerCurrentDistance;
	public float worldFingerCurrentDistance;

	public Vector2[] startScreenFingerPositions;
	public Vector2[] currentScreenFingerPositions;

	#endregion

	#region Constructors

	/// <summary>
	/// A new pinch starts in the BEGIN phase and is tagged as a PINCH gesture.
	/// </summary>
	public PinchInfo() : base() {
		phase = GesturePhaseType.BEGIN;
		_gestureType = TrackpadGestureType.PINCH;
	}

	#endregion

	/// <summary>
	/// Needs at least two entries in currentScreenFingerPositions. Each axis is the smaller finger
	/// coordinate plus the current distance. For fingers at (100,200) and (300,250) with distance
	/// d, the first vector is (100+d, 200+d).
	/// </summary>
	public static implicit operator ScaleManager.InputData(PinchInfo p_pinchInfo) {
		return new ScaleManager.InputData(new Vector2(
		      p_pinchInfo.screenFingerCurrentDistance + Mathf.Min(p_pinchInfo.currentScreenFingerPositions[0].x, p_pinchInfo.currentScreenFingerPositions[1].x),
		      p_pinchInfo.screenFingerCurrentDistance + Mathf.Min(p_pinchInfo.currentScreenFingerPositions[0].y, p_pinchInfo.currentScreenFingerPositions[1].y)),
		   new Vector2(p_pinchInfo.deltaScreenFingerDistanceX, p_pinchInfo.deltaScreenFingerDistanceY),
		   p_pinchInfo.screenFingerCurrentDistance);
	}

}
