/*
 * On Start, places the screen's x at minus its rect width; for an 800-wide rect, that is -800.
 */
using UnityEngine;
using UnityEngine.UI;

using Albeza.Utilities;

namespace Beltato.Hub
{
	public class MenuScreenPositionInitializer : MonoBehaviour
	{
		[SerializeField] private RectTransformOffsetPosition2D _screenRectTransformPosition;
		[SerializeField] private RectTransform _rectTransform;

        private void Start()
        {
            _screenRectTransformPosition.x = -_rectTransform.rect.width;
        }
	}
}
