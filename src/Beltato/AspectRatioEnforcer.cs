/*
 * Stretches a UI RectTransform's anchors to match the game UI camera's viewport rect, and refits
 * them whenever the camera manager reports an aspect-ratio change.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Object = UnityEngine.Object;

namespace Beltato
{
	public class AspectRatioEnforcer : MonoBehaviour
	{
		public RectTransform enforcerObject;

		/// <summary>
		/// If no camera manager exists when Start runs, nothing is hooked up and the object keeps
		/// its own anchors.
		/// </summary>
		private void Start()
		{
			if (CameraManager.instance != null)
			{
				UpdateAspectRatioEnforcer();
				CameraManager.instance.AddOverlayAspectRatioKeeper(enforcerObject.gameObject);
				CameraManager.instance.onChangeAspectRatio += UpdateAspectRatioEnforcer;
			}
		}

		/// <summary>
		/// Anchors mirror the viewport offset on both sides: a rect x of 0.1 and y of 0 give
		/// anchors from (0.1, 0) to (0.9, 1).
		/// </summary>
		private void UpdateAspectRatioEnforcer()
		{
			Vector2 min = new Vector2(CameraManager.instance.cameraGameUI.rect.x, CameraManager.instance.cameraGameUI.rect.y);
			Vector2 max = new Vector2(1 - CameraManager.instance.cameraGameUI.rect.x, 1 - CameraManager.instance.cameraGameUI.rect.y);

			enforcerObject.anchorMin = min;
			enforcerObject.anchorMax = max;
		}

		private void OnDestroy()
		{
			if (CameraManager.instance != null)
			{
				CameraManager.instance.onChangeAspectRatio -= UpdateAspectRatioEnforcer;
			}
		}
	}
}
