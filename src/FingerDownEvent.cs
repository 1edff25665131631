/*
 * A finger-down event that adds nothing to the FingerEvent base.
 */
using UnityEngine;

public class FingerDownEvent : FingerEvent
{

}
