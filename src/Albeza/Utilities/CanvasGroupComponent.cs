/*
 * Exposes the required CanvasGroup's alpha, interactable and raycast-blocking settings through
 * ICanvasGroup, looking the component up on first use.
 */
using UnityEngine;

namespace Albeza.Utilities
{
	[RequireComponent(typeof(CanvasGroup))]
	public class CanvasGroupComponent : MonoBehaviour, ICanvasGroup
	{
		private CanvasGroup _canvasGroupInstance;
		private CanvasGroup _canvasGroup
		{
			get
			{
				// Fetched once and cached; Unity's null comparison also triggers a fresh lookup if
				// the cached component was destroyed.
				if (_canvasGroupInstance == null)
					_canvasGroupInstance = GetComponent<CanvasGroup>();

				return _canvasGroupInstance;
			}
		}

		public float alpha
		{
			get
			{
				return _canvasGroup.alpha;
			}
			set
			{
				_canvasGroup.alpha = value;
			}
		}

		public bool interactable
		{
			set
			{
				_canvasGroup.interactable = value;
			}
		}

		public bool blockRaycasts
		{
			set
			{
				_canvasGroup.blocksRaycasts = value;
			}
		}
	}
}
