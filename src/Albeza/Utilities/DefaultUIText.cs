/*
 * Exposes the sibling Text's content, colour, visibility and the object's position as plain
 * properties, fetching the Text on first use and caching it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Albeza.Utilities
{
    /// <summary>
    /// A Unity UI text behind IUIText; the Text counterpart of TextMeshProUIText.
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class DefaultUIText : MonoBehaviour, IUIText
    {
        private Text _textComponent;

        public string text
        {
            get => _text.text;
            set => _text.text = value;
        }

        public Color color
        {
            get => _text.color;
            set => _text.color = value;
        }

        public float alpha
        {
            get => _text.color.a;
            // Only alpha changes; the current red, green and blue are kept.
            set => _text.color = new Color(_text.color.r, _text.color.g, _text.color.b, value);
        }

        public float x
        {
            get => transform.position.x;
            // Position is in world space, and the Vector2 converts with z = 0, so setting x or y
            // also resets z.
            set => transform.position = new Vector2(value, transform.position.y);
        }

        public float y
        {
            get => transform.position.y;
            set => transform.position = new Vector2(transform.position.x, value);
        }

        bool IUIText.enabled
        {
            get => _text.enabled;
            set => _text.enabled = value;
        }

        private Text _text
        {
            get
            {
                if (_textComponent == null)
                {
                    _textComponent = GetComponent<Text>();
                }
                return _textComponent;
            }
        }
    }
}
