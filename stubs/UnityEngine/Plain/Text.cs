// Stand-in for the Unity engine: fonts, text meshes, text measuring and text assets.
// Nothing is drawn. A font measures every glyph as half its size wide, so widths and line counts
// are plain but always the same for the same text.
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal = 0
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8
    }

    public struct CharacterInfo
    {
        public int advance { get; set; }
    }

    public class Font : Object
    {
        private static Font s_default;

        public Font(string name)
        {
            this.name = name;
        }

        /// <summary>The font that texts and text meshes have when the scene gave them none.</summary>
        internal static Font builtin
        {
            get { return s_default ?? (s_default = new Font("Arial")); }
        }

        public int fontSize { get; set; } = 16;

        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
        {
            info = new CharacterInfo();
            if (char.IsControl(ch))
                return false;
            info.advance = Mathf.RoundToInt((size > 0 ? size : fontSize) * 0.5f);
            return true;
        }
    }

    /// <summary>The 3D text of a mesh: it keeps its text and look.</summary>
    public class TextMesh : Component
    {
        private Font _font;

        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public TextAnchor anchor { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public float characterSize { get; set; } = 1f;

        public Font font
        {
            get { return _font ?? Font.builtin; }
            set { _font = value; }
        }
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public Vector2 generationExtents;
    }

    public class TextGenerator
    {
        /// <summary>The height of the text wrapped by words to the settings' width: its lines times the line height.</summary>
        public float GetPreferredHeight(string str, TextGenerationSettings settings)
        {
            if (string.IsNullOrEmpty(str))
                return 0f;
            Font __font = settings.font ?? Font.builtin;
            float __maxWidth = settings.generationExtents.x;
            int __lines = 0;
            foreach (string __paragraph in str.Split('\n'))
            {
                __lines++;
                float __lineWidth = 0f;
                foreach (string __word in __paragraph.Split(' '))
                {
                    float __wordWidth = 0f;
                    foreach (char __char in __word + " ")
                    {
                        if (__font.GetCharacterInfo(__char, out CharacterInfo __info, settings.fontSize, settings.fontStyle))
                            __wordWidth += __info.advance;
                    }
                    if (__lineWidth > 0f && __maxWidth > 0f && __lineWidth + __wordWidth > __maxWidth)
                    {
                        __lines++;
                        __lineWidth = 0f;
                    }
                    __lineWidth += __wordWidth;
                }
            }
            return __lines * settings.fontSize * (settings.lineSpacing > 0f ? settings.lineSpacing : 1f);
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }
}
