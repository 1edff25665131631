/*
 * A finger event carrying a hover phase and a previously selected object, both writable only
 * within the assembly.
 */
using UnityEngine;

public class FingerHoverEvent : FingerEvent
{
    FingerHoverPhase phase;

    internal GameObject PreviousSelection;

    public FingerHoverPhase Phase
    {
        get { return phase; }
        internal set { phase = value; }
    }
}
