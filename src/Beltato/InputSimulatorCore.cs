using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    public enum SimulatedFingerStateType
    {
        NONE,
        BEGIN,
        UPDATE,
        FINISH
    }

    /// <summary>
    /// One simulated touch: its phase, where it is and how far it moved this frame.
    /// </summary>
    public class SimulatedFinger
    {
        public SimulatedFingerStateType phase;
        public Vector2 position;
        public Vector2 deltaPosition;
    }

    /// <summary>
    /// Touches simulated on a desktop, read by ScaleManager in place of the device's touches while
    /// isSimulating is true. Initialize starts with no finger down.
    /// </summary>
    public static class InputSimulatorCore
    {
        public static Dictionary<int, SimulatedFinger> fingers { get; private set; } = new Dictionary<int, SimulatedFinger>();
        public static List<int> activeFingersID { get; private set; } = new List<int>();
        public static Vector2 touchScreenPosition { get; private set; }

        public static int fingersCount { get { return activeFingersID.Count; } }

        public static bool isSimulating { get { return activeFingersID.Count > 0; } }

        public static void Initialize()
        {
            fingers = new Dictionary<int, SimulatedFinger>();
            activeFingersID = new List<int>();
            touchScreenPosition = Vector2.zero;
        }
    }
}
