// Stand-in for FingerGestures (the touch-gesture library whose event, gesture and raycaster files the
// game keeps in src/): the fingers touching the screen, read from the engine's Input.touches.
using System.Collections.Generic;
using UnityEngine;

public class FingerGestures
{
    public class Finger
    {
        public Finger(Vector2 p_position)
        {
            Position = p_position;
        }

        /// <summary>Screen position.</summary>
        public Vector2 Position { get; private set; }
    }

    public interface IFingerList
    {
        int Count { get; }
        Finger this[int p_index] { get; }
    }

    private class FingerList : List<Finger>, IFingerList
    {
    }

    /// <summary>The fingers on the screen now.</summary>
    public static IFingerList Touches
    {
        get
        {
            FingerList __fingers = new FingerList();
            foreach (Touch __touch in Input.touches)
            {
                __fingers.Add(new Finger(__touch.position));
            }
            return __fingers;
        }
    }
}
