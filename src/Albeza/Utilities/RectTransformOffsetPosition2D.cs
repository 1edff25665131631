using UnityEngine;

namespace Albeza.Utilities
{
    /// <summary>
    /// Position of a stretched RectTransform given by its left and bottom offsets. Setting one moves
    /// both edges on that axis, so the size is kept: x = -width puts a panel just off the left side.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class RectTransformOffsetPosition2D : MonoBehaviour, IPosition2D
    {
        public float x
        {
            get => _rectTransform.offsetMin.x;
            set
            {
                float __width = _rectTransform.offsetMax.x - _rectTransform.offsetMin.x;
                _rectTransform.offsetMin = new Vector2(value, _rectTransform.offsetMin.y);
                _rectTransform.offsetMax = new Vector2(value + __width, _rectTransform.offsetMax.y);
            }
        }

        public float y
        {
            get => _rectTransform.offsetMin.y;
            set
            {
                float __height = _rectTransform.offsetMax.y - _rectTransform.offsetMin.y;
                _rectTransform.offsetMin = new Vector2(_rectTransform.offsetMin.x, value);
                _rectTransform.offsetMax = new Vector2(_rectTransform.offsetMax.x, value + __height);
            }
        }

        private RectTransform _rectTransform => (RectTransform)transform;
    }
}
