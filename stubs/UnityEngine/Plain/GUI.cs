// Stand-in for the Unity engine: the immediate-mode GUI. Nothing is drawn and no button is pressed.
namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public int fontSize { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public static class GUI
    {
        public static void Box(Rect position, string text, GUIStyle style)
        {
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static bool Button(Rect position, string text)
        {
            // Always false here, whereas in Unity it is true when the user clicks the button.
            return false;
        }
    }

    public static class GUILayout
    {
        public static void FlexibleSpace()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void Label(string text)
        {
        }
    }
}
