/*
 * Shows one PDF page at a time inside a scroll view, using two RawImages. The main image holds the
 * current page, and a spare receives the incoming page during an animated switch; when the switch
 * ends, the two references swap roles. Rendering sizes the image and the scroll content to the
 * page, asks the base class for a texture at reduced scale unless the page is wide, prunes the
 * texture cache to the current page and its neighbours, and generates the following page ahead of
 * time. Page-button clicks reach the caller only after EnablePageSwitchButtons registers a
 * callback. StateInitialize must run before any switch, because it creates the tween service that
 * switches use.
 */
using System;
using System.Collections.Generic;
using Beltato.Optimization.Render;
using Beltato.PDFContent.Model;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Action = System.Action;

namespace Beltato.PDFContent.View
{
	public class PDFViewPageState : PDFViewScrollingState
	{
		[Header("PageView Properties"), SerializeField] private RawImage _imagePdfPage;
		/// <summary>
		/// Spare image; it is active only between the start and the end of a switch animation, and
		/// holds the incoming page during that time.
		/// </summary>
		[SerializeField] private RawImage _imagePdfNextPage;

		/// <summary>
		/// Scale applied to the render size of pages that are not wide; at 0.45, a 1000x1400 image
		/// is rendered at 450x630.
		/// </summary>
		[SerializeField] private float _qualityPercent = 0.45f;

		[SerializeField] private Button _buttonNextPage;
		[SerializeField] private Button _buttonPreviousPage;

		private Albeza.TweenService.ITweenService _switchPageTweenService;
		private TimerNode _timerSwitchPage;

		/// <summary>
		/// Set by EnablePageSwitchButtons and cleared by DisableInteractions; while it is null,
		/// clicks on the page buttons have no effect.
		/// </summary>
		private event Action<PageSwitchType> _onSwitchPageClicked;

		public void HandleRender(PDFPage p_pdfPage, PDFPage p_pdfNextPage, PDFRenderer p_pdfRenderer,
			Dictionary<int, Texture2D> p_dictPageTextureCache)
		{
			RenderPDFPageToUIImage(p_pdfPage, p_pdfNextPage, _imagePdfPage, p_pdfRenderer, p_dictPageTextureCache);
		}

		#region STATE IMPLEMENTATIONS

		public override void StateInitialize()
		{
			// Leaves the state hidden, with the main page transparent, input off and the spare
			// image inactive.
			_switchPageTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			base.StateInitialize();

			SetPDFImageAlpha(0);
			DisableInteractions();
			_imagePdfNextPage.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}

		public override void StateOnDisable()
		{
			SetUIRawImageAlpha(_imagePdfPage, 0);
		}

		public override void ClearState()
		{
			SetPDFImageAlpha(0);
		}

		public override PDFViewStateType GetStateType()
		{
			return PDFViewStateType.PAGE;
		}

		#endregion

		#region INTERACTION

		/// <summary>
		/// Page images are sized against the visible viewport rather than against the content.
		/// </summary>
		protected override Vector2 _pdfRenderSize => _scroll.viewport.rect.size;

		public override void HandleClick(Vector2 p_position, Canvas p_pdfCanvas)
		{
			// The next button is tested first, so a point that lies inside both buttons counts as
			// NEXT.
			if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform) _buttonNextPage.transform, p_position,
				p_pdfCanvas.worldCamera))
			{
				_onSwitchPageClicked?.Invoke(PageSwitchType.NEXT);
			}
			else if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform) _buttonPreviousPage.transform, p_position,
				p_pdfCanvas.worldCamera))
			{
				_onSwitchPageClicked?.Invoke(PageSwitchType.PREVIOUS);
			}
		}

		public void EnablePageSwitchButtons(Action<PageSwitchType> p_calllbackOnClick)
		{
			_onSwitchPageClicked = p_calllbackOnClick;
			EnableScrolling();
		}

		/// <summary>
		/// Disable all clicks on the view screen and touch events.
		/// </summary>
		public override void DisableInteractions()
		{
			_onSwitchPageClicked = null;
			DisableScrolling();
		}

		#endregion

		#region UI UPDATES

		public void SetPDFImageAlpha(float p_value)
		{
			SetUIRawImageAlpha(_imagePdfPage, p_value);
		}

		private void SetUIRawImageAlpha(RawImage p_rawImage, float p_value)
		{
			p_rawImage.color = new Color(p_rawImage.color.r, p_rawImage.color.g, p_rawImage.color.b, p_value);
		}

		public RawImage GetPDFPageImage()
		{
			// While a switch is running, the spare holds the incoming page, so it is returned
			// instead of the main image.
			if (_imagePdfNextPage.IsActive())
			{
				return _imagePdfNextPage;
			}

			return _imagePdfPage;
		}

		#endregion

		#region PAGE UPDATES

		public void SwitchPageAnimated(PDFPage p_pdfPage, PDFPage p_pdfNextPage, PageSwitchType p_pageSwitchType, Rect
			p_boundsRect,
			PDFRenderer p_pdfRenderer, Dictionary<int, Texture2D> p_dictPageTextureCache, Action p_callbackFinish)
		{
			// The incoming page is rendered into the spare image, so the current page stays
			// visible while both slide.
			RenderPDFPageToUIImage(p_pdfPage, p_pdfNextPage, _imagePdfNextPage, p_pdfRenderer, p_dictPageTextureCache);
			_imagePdfNextPage.gameObject.SetActive(true);

			//Prepare animation
			float __nextPageInitialPosition =
				_imagePdfPage.rectTransform.rect.center.x + (p_boundsRect.width) * (int) p_pageSwitchType;

			// The spare starts one bounds width away from the main image's centre, on the side set
			// by the sign of the switch type's integer value. With centre 0, width 800 and value
			// 1, it starts at 800 and the distance is 800; the tween then moves it to 0 while the
			// old page goes from 0 to -800.
			float __distanceBetweenPages =
				__nextPageInitialPosition - _imagePdfPage.rectTransform.rect.center.x;

			_imagePdfNextPage.rectTransform.anchoredPosition = new Vector2(__nextPageInitialPosition,
				_imagePdfNextPage.rectTransform.anchoredPosition.y);

			// Cancelling the pending timer means only the latest call starts its tween, three
			// frames after the call.
			_timerSwitchPage?.Cancel();
			_timerSwitchPage = Timer.WaitFrames(3, () =>
			{
				_switchPageTweenService.StartNewTween(__nextPageInitialPosition,
					__nextPageInitialPosition - __distanceBetweenPages, 0.35f, EaseType.QUAD_OUT,
					p_value =>
					{
						// The old page is kept exactly one distance behind the incoming one, so
						// the two move as a pair.
						_imagePdfNextPage.rectTransform.anchoredPosition = new Vector2(p_value,
							_imagePdfNextPage.rectTransform.anchoredPosition.y);
						_imagePdfPage.rectTransform.anchoredPosition = new Vector2(
							_imagePdfNextPage.rectTransform.anchoredPosition.x - __distanceBetweenPages,
							_imagePdfPage.rectTransform.anchoredPosition.y);
					},
					() =>
					{
						RawImage p_rawImage = _imagePdfPage;
						// The old image takes the incoming page's size before the swap; it is hidden
						// and becomes the spare for the next switch.
						p_rawImage.rectTransform.sizeDelta = _imagePdfNextPage.rectTransform.sizeDelta;
						// Swapping the references makes the incoming image the main one and turns
						// the old one into the hidden spare for the next switch.
						_imagePdfPage = _imagePdfNextPage;
						_imagePdfNextPage = p_rawImage;
						_imagePdfNextPage.gameObject.SetActive(false);
						p_callbackFinish?.Invoke();
					},
					TweenLoopType.NONE,
					UpdateTimeType.UPDATE
				);
			});
		}

		private void RenderPDFPageToUIImage(PDFPage p_pdfPage, PDFPage p_pdfNextPage, RawImage p_uiImage,
			PDFRenderer p_pdfRenderer, Dictionary<int, Texture2D> p_dictPageTextureCache)
		{
			Vector2 __imageSize = GetImageSizeForPDFPage(p_pdfPage);
			p_uiImage.rectTransform.sizeDelta = __imageSize;
			// The content is sized to match the image, so the scroll range equals the page size.
			_scroll.content.sizeDelta = __imageSize;
			p_uiImage.rectTransform.anchoredPosition = Vector2.zero;

			p_uiImage.texture = GeneratePDFTexture(p_pdfPage, __imageSize, p_dictPageTextureCache, p_pdfRenderer);

			// Pruning runs after the current page's texture has been fetched and assigned.
			ClearUnusedPages(p_pdfPage.PageIndex, p_dictPageTextureCache);

			// The next page's texture is only generated ahead of time; it is not assigned to any
			// image.
			if (p_pdfNextPage != null)
			{
				__imageSize = GetImageSizeForPDFPage(p_pdfNextPage);
				GeneratePDFTexture(p_pdfNextPage, __imageSize, p_dictPageTextureCache, p_pdfRenderer);
			}
		}

		public override Texture2D GeneratePDFTexture(PDFPage p_pdfPage, Vector2 p_pdfImageSize,
			Dictionary<int, Texture2D> p_dictPageTextureCache, PDFRenderer p_pdfRenderer)
		{
			// Wide pages render at full size; all other pages are scaled by _qualityPercent.
			float __renderPercent = PDFPageIsWide(p_pdfPage) ? 1f : _qualityPercent;
			return base.GeneratePDFTexture(p_pdfPage, p_pdfImageSize * __renderPercent, p_dictPageTextureCache,
				p_pdfRenderer);
		}

		private void ClearUnusedPages(int p_currentPage, Dictionary<int, Texture2D> p_dictPageTextureCache)
		{
			// The keys are copied first, because removing entries while enumerating the
			// dictionary's Keys would throw.
			int[] __keys = new int[p_dictPageTextureCache.Count];
			p_dictPageTextureCache.Keys.CopyTo(__keys, 0);

			foreach (int __key in __keys)
			{
				// Keeps the current page index and its two neighbours. With current page 5, keys
				// 4, 5 and 6 stay, while keys 3 and 7 have their textures destroyed and are
				// removed.
				if (__key != p_currentPage && __key != p_currentPage + 1 && __key != p_currentPage - 1)
				{
					Destroy(p_dictPageTextureCache[__key]);
					p_dictPageTextureCache.Remove(__key);
				}
			}
		}

		#endregion
	}
}
