/*
 * On Start, makes the menu canvas group fully transparent and turns off its raycast blocking and
 * interactivity, so it begins hidden and inert.
 */
using UnityEngine;
using UnityEngine.UI;

using Albeza.Utilities;

namespace Beltato.Hub
{
	public class MenuScreenCanvasInitializer : MonoBehaviour
	{
        [SerializeField] private CanvasGroupComponent _canvasGroup;

        private void Start()
        {
            _canvasGroup.blockRaycasts = false;
            _canvasGroup.alpha = 0;
            _canvasGroup.interactable = false;
        }
	}
}
