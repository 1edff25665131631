// Stand-in for TextMesh Pro (TMPro): the text components. Nothing is laid out or drawn: each keeps
// its text and colour, and the width of its rendered text is 0.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A text in the 3D scene.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : MonoBehaviour
    {
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private Color m_fontColor = Color.white;

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        public Color color
        {
            get { return m_fontColor; }
            set { m_fontColor = value; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        public float renderedWidth
        {
            get { return 0f; }
        }
    }

    /// <summary>A text on a UI canvas.</summary>
    public class TextMeshProUGUI : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;

        public string text
        {
            get { return m_text; }
            set { m_text = value; }
        }

        /// <summary>The alpha of color.</summary>
        public float alpha
        {
            get { return color.a; }
            set
            {
                Color __color = color;
                __color.a = value;
                color = __color;
            }
        }
    }
}
