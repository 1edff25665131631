/*
 * Adapts a TextMeshProUGUI on the same GameObject to the text, color, alpha and 2D position
 * interfaces. Text, alpha and color pass straight through to the TextMeshPro component. x and y
 * read and write the transform's position.
 */
using TMPro;
using UnityEngine;

namespace Albeza.Utilities.TextMeshPro
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextMeshProUIText : MonoBehaviour, IUIText, IPosition2D, IColor, IText
    {
        private TextMeshProUGUI _textMeshProComponent;

        public string text
        {
            get => _textMeshPro.text;
            set => _textMeshPro.text = value;
        }

        public float alpha
        {
            get => _textMeshPro.alpha;
            set => _textMeshPro.alpha = value;
        }

        public Color color
        {
            get => _textMeshPro.color;
            set => _textMeshPro.color = value;
        }

        public float x
        {
            get => transform.position.x;
            // A Vector2 converts to a Vector3 with z set to 0, so setting x or y also resets z to
            // 0.
            set => transform.position = new Vector2(value, transform.position.y);
        }

        public float y
        {
            get => transform.position.y;
            set => transform.position = new Vector2(transform.position.x, value);
        }

        /// <summary>
        /// Explicit implementation that maps IUIText.enabled onto this component's enabled flag.
        /// </summary>
        bool IUIText.enabled
        {
            get => enabled;
            set => enabled = value;
        }

        private TextMeshProUGUI _textMeshPro
        {
            get
            {
                // The component is looked up on first use and cached after that; RequireComponent
                // keeps it present on the GameObject.
                if (_textMeshProComponent == null)
                {
                    _textMeshProComponent = GetComponent<TextMeshProUGUI>();
                }
                return _textMeshProComponent;
            }
        }
    }
}
