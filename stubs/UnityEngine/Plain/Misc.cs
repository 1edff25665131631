// Stand-in for the Unity engine: the smaller types the game names (RectOffset, TouchScreenKeyboard).
namespace UnityEngine
{
    /// <summary>Four insets of a layout, in pixels.</summary>
    [System.Serializable]
    public class RectOffset
    {
        [SerializeField] private int m_Left;
        [SerializeField] private int m_Top;

        public int left { get { return m_Left; } set { m_Left = value; } }
        public int top { get { return m_Top; } set { m_Top = value; } }
    }

    /// <summary>The on-screen keyboard; none opens on this machine.</summary>
    public class TouchScreenKeyboard
    {
    }
}
