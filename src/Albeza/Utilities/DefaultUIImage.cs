/*
 * Exposes the sibling Image's sprite, colour, visibility and size, and the object's position, as
 * plain properties, fetching the Image on first use and caching it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Albeza.Utilities
{
    /// <summary>
    /// A Unity UI image behind IUIImage.
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class DefaultUIImage : MonoBehaviour, IUIImage
    {
        private Image _imageComponent;

        public Sprite sprite
        {
            get => _image.sprite;
            set => _image.sprite = value;
        }

        public float alpha
        {
            get => _image.color.a;
            // Only alpha changes; the current red, green and blue are kept.
            set => _image.color = new Color(_image.color.r, _image.color.g, _image.color.b, value);
        }

        public Color imageColor
        {
            get => _image.color;
            set => _image.color = value;
        }

        bool IUIImage.enabled
        {
            get => _image.enabled;
            set => _image.enabled = value;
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

        public float width
        {
            // Reads the laid-out rect but writes sizeDelta; the two agree only when the anchors do
            // not stretch on that axis.
            get => _image.rectTransform.rect.width;
            set => _image.rectTransform.sizeDelta = new Vector2(value, _image.rectTransform.sizeDelta.y);
        }

        public float height
        {
            get => _image.rectTransform.rect.height;
            set => _image.rectTransform.sizeDelta = new Vector2(_image.rectTransform.sizeDelta.x, value);
        }

        public void SetActive(bool p_active)
        {
            gameObject.SetActive(p_active);
        }

        private Image _image
        {
            get
            {
                // Unity's null check is also true once the component is destroyed, so a fresh
                // lookup is done then.
                if (_imageComponent == null)
                {
                    _imageComponent = GetComponent<Image>();
                }
                return _imageComponent;
            }
        }
    }
}
