/*
 * An abstract component whose subclasses decide, from a gesture and its touch list, whether that
 * gesture may begin.
 */
using UnityEngine;

using TouchPhase = UnityEngine.TouchPhase;

public abstract class GestureRecognizerDelegate : MonoBehaviour
{
	public abstract bool CanBegin( Gesture gesture, FingerGestures.IFingerList touches );
}
