/*
 * Animates a move between a grid thumbnail and the full PDF page. It clones both images under a
 * shared parent, then tweens one clone's anchored position and size onto the other's. For FADE_OUT
 * the page clone shrinks onto the thumbnail clone; otherwise the thumbnail clone grows onto the
 * page. The target clone stays hidden throughout, and both clones are destroyed after the finish
 * callback, so the original images are only read.
 */
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;
using Action = System.Action;

namespace Beltato.PDFContent.View
{
	public class ViewTransitionAnimation
	{
		private ITweenService _transitionTweenService;

		public ViewTransitionAnimation()
		{
			_transitionTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
		}

		private RawImage CloneThumbnailImage(RawImage p_toClone, RectTransform p_newParent)
		{
			RawImage __clone = Object.Instantiate(p_toClone);
			RectTransform __parent = (RectTransform) p_toClone.rectTransform.parent;
			// The clone is placed at the thumbnail cell's world position before reparenting, so it
			// starts where the cell appears on screen.
			__clone.rectTransform.position = __parent.position;
			__clone.rectTransform.SetParent(p_newParent);
			__clone.rectTransform.sizeDelta = p_toClone.rectTransform.sizeDelta;
			__clone.rectTransform.localScale = new Vector2(1, 1);

			return __clone;
		}

		private RawImage ClonePDFPage(RawImage p_toClone, RectTransform p_newParent)
		{
			RawImage __clone = Object.Instantiate(p_toClone);
			__clone.rectTransform.SetParent(p_newParent);
			__clone.rectTransform.sizeDelta = p_toClone.rectTransform.sizeDelta;
			__clone.rectTransform.localScale = new Vector2(1, 1);
			// The position is set after reparenting and resetting the scale, and copies the page's
			// world position.
			__clone.rectTransform.position = p_toClone.rectTransform.position;

			return __clone;
		}

		public void ThumbnailTransitionToPage(RawImage p_thumbnail, RawImage p_pdfPage,
			FadeType p_transitionType, float p_duration, RectTransform p_viewTransform,
			System.Action<float> p_onUpdateCallback, System.Action p_onFinishedCallback)
		{
			RawImage __thumbnailClone = CloneThumbnailImage(p_thumbnail, p_viewTransform);
			RawImage __pageClone = ClonePDFPage(p_pdfPage, p_viewTransform);
			// Both clones show the page texture, so only position and size change during the
			// tween.
			__thumbnailClone.texture = p_pdfPage.texture;
			__thumbnailClone.rectTransform.anchorMin = __pageClone.rectTransform.anchorMin;
			// Matching anchors keeps both clones' anchored positions in the same frame, so
			// interpolating between them lines up the ends.
			__thumbnailClone.rectTransform.anchorMax = __pageClone.rectTransform.anchorMax;

			RectTransform __changingClone = __thumbnailClone.rectTransform;
			RectTransform __stillClone = __pageClone.rectTransform;
			if (p_transitionType == FadeType.FADE_OUT)
			{
				__changingClone = __pageClone.rectTransform;
				__stillClone = __thumbnailClone.rectTransform;
			}

			Vector3 __startingPos = __changingClone.anchoredPosition;
			Vector3 __targetPos = __stillClone.anchoredPosition;

			Vector2 __startingScale = __changingClone.sizeDelta;
			Vector2 __targetScale = __stillClone.sizeDelta;

			// The target clone is hidden; only its position and size are read, as the tween's end
			// values.
			__stillClone.gameObject.SetActive(false);

			_transitionTweenService.StartNewTween(0, 1, p_duration, EaseType.CUBIC_IN_OUT, p_value =>
				{
					__changingClone.anchoredPosition = Vector3.Lerp(__startingPos, __targetPos, p_value);
					__changingClone.sizeDelta = Vector2.Lerp(__startingScale, __targetScale, p_value);
					p_onUpdateCallback?.Invoke(p_value);
				},
				() =>
				{
					// The finish callback runs before the clones are destroyed.
					p_onFinishedCallback?.Invoke();
					Object.Destroy(__thumbnailClone.gameObject);
					Object.Destroy(__pageClone.gameObject);
				},
				TweenLoopType.NONE,
				UpdateTimeType.UPDATE);
		}
	}
}
