/*
 * Shows all pages of a PDF as thumbnails in a grid inside a scroll view, with one highlight image
 * that fades and moves to mark the selected thumbnail. HandleRender grows the list of thumbnail
 * objects to the page count. Three frames later it fills each one with a cached or newly rendered
 * texture, hides surplus entries, scrolls the grid toward the current page and shows the highlight
 * there. A click picks the thumbnail whose cell contains the point and reports its index through
 * the callback set by ListenToThumbnailEvents. The thumbnail list and the tween services exist
 * only after StateInitialize.
 */
using System.Collections.Generic;
using Beltato.Optimization.Render;
using Paroxe.PdfRenderer;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;

namespace Beltato.PDFContent.View
{
	public class PDFViewThumbnailState : PDFViewScrollingState
	{
		/// <summary>
		/// Set by ListenToThumbnailEvents and cleared by ClearEvents; while it is null, clicks
		/// still move the highlight but report nothing.
		/// </summary>
		private System.Action<int> _onThumbnailClickCallback;

		[Header("ThumbnailView Properties"), SerializeField]
		private GameObject _thumbnailPrefab;

		[SerializeField] private GridLayoutGroup _thumbnailGrid;
		[SerializeField] private CanvasGroup _gridCanvasGroup;
		[SerializeField] private Image _thumbnailHighlight;
		/// <summary>
		/// Holds the RawImage from the second child of each spawned prefab; its parent is the cell
		/// used for hit tests and for the highlight position. The list only grows, except when
		/// ClearState empties it.
		/// </summary>
		private List<RawImage> _listThumbnailImages;

		/// <summary>
		/// Index into _listThumbnailImages of the highlighted thumbnail; it starts at 0.
		/// </summary>
		private int _currentThumbnail;

		private ITweenService _highlightFadeTweenService;
		private ITweenService _gridFadeTweenService;

		#region STATE OVERRIDES

		public override void StateInitialize()
		{
			_highlightFadeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_gridFadeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			base.StateInitialize();
			_listThumbnailImages = new List<RawImage>();
			SetThumbnailHighlight(false);
		}

		public override void StateOnEnable(PDFViewStateType p_fromStateType, params object[] p_enableParameter)
		{
		}

		public override void StateOnDisable()
		{
		}

		public override void ClearState()
		{
			// The loop starts at child 1, so the grid's first child survives while every other
			// child object is destroyed.
			_gridCanvasGroup.alpha = 0f;
			_listThumbnailImages.Clear();
			SetThumbnailHighlight(false);
			for (int __i = 1; __i < _thumbnailGrid.transform.childCount; __i++)
			{
				GameObject.Destroy(_thumbnailGrid.transform.GetChild(__i).gameObject);
			}
		}

		public override PDFViewStateType GetStateType()
		{
			return PDFViewStateType.THUMBNAILS;
		}

		#endregion

		#region INTERACTIONS

		/// <summary>
		/// Given the press of the user on the grid, find from all thumbnails, the one that was touched.
		/// </summary>
		/// <param name="p_clickPosition">The on-screen position that user pressed.</param>
		/// <param name="p_pdfCanvas">The canvas to offset the position.</param>
		public override void HandleClick(Vector2 p_clickPosition, Canvas p_pdfCanvas)
		{
			for (int __i = 0; __i < _listThumbnailImages.Count; __i++)
			{
				RawImage __thumbnail = _listThumbnailImages[__i];

				// Hit tests use the thumbnail's parent, so the whole cell counts, not just the
				// image.
				if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform) __thumbnail.rectTransform.parent,
					p_clickPosition,
					p_pdfCanvas.worldCamera))
				{
					// Clicking a different thumbnail moves the highlight with a fade out and a
					// fade in, and reports the index after the fade in. Clicking the already
					// highlighted one hides the highlight and reports the index at once.
					if (_currentThumbnail != __i)
					{
						_currentThumbnail = __i;
						SwitchThumbnailHighlight(__thumbnail.rectTransform.parent.position, () =>
						{
							_onThumbnailClickCallback?.Invoke(__i);
						});
					}
					else
					{
						SetThumbnailHighlight(false);
						_onThumbnailClickCallback?.Invoke(__i);
					}
					// Stops at the first hit, so overlapping cells resolve to the lower index.
					return;
				}
			}
		}

		#endregion

		#region UPDATES

		/// <summary>
		/// Thumbnail images are sized against the grid's cell size.
		/// </summary>
		protected override Vector2 _pdfRenderSize => _thumbnailGrid.cellSize;

		public void HandleRender(PDFPage[] p_pdfPages, int p_currentPage, PDFRenderer p_pdfRenderer,
			Dictionary<int, Texture2D> p_dictThumbnailTextureCache)
		{
			gameObject.SetActive(true);

			//Spawn all thumbnail objects before rendering
			if (_listThumbnailImages.Count < p_pdfPages.Length)
			{
				// Creates only the missing objects: with 4 existing objects and 10 pages, 6 are
				// added.
				for(int __i = p_pdfPages.Length-_listThumbnailImages.Count; __i > 0; __i--)
				{
					CreateThumbnail();
				}
			}

			//Wait frames to render all objects
			Timer.WaitFrames(3, () =>
			{
				//Error handling for empty objects
				for (int __i = 0; __i < _listThumbnailImages.Count; __i++)
				{
					// Entries whose parent has been destroyed are skipped.
					if (_listThumbnailImages[__i].transform.parent)
					{
						if (__i < p_pdfPages.Length)
						{
							_listThumbnailImages[__i].transform.parent.GetComponent<RectTransform>().gameObject.SetActive(true);
							Vector2 __imageSize = GetImageSizeForPDFPage(p_pdfPages[__i]);
							Texture2D __texture;
							
							// Cache keys are page indices, so a page rendered once is reused on
							// later calls.
							if (p_dictThumbnailTextureCache.TryGetValue(p_pdfPages[__i].PageIndex, out __texture))
							{
								_listThumbnailImages[__i].texture = __texture;
							}
							else
							{
								__texture = p_pdfRenderer.RenderPageToTexture(p_pdfPages[__i],
									Mathf.RoundToInt(__imageSize.x),
									Mathf.RoundToInt(__imageSize.y));
								p_dictThumbnailTextureCache.Add(p_pdfPages[__i].PageIndex, __texture);
							}


							_listThumbnailImages[__i].texture = __texture;
							_listThumbnailImages[__i].rectTransform.sizeDelta = __imageSize;
						}
						else
						{
							// Objects beyond the page count are hidden and lose their texture
							// rather than being destroyed.
							_listThumbnailImages[__i].transform.parent.gameObject.SetActive(false);
							_listThumbnailImages[__i].texture = null;
						}
					}
				}

				//Reposition Grid Scroll
				ResetScrollPosition();
				// Worked example: current page 20 and 30 thumbnails give 2 and 4, so the ratio is
				// 0.5. With spacing 20, top padding 10 and content height 2000, the offset is
				// (2*(0.01*3)+0.005)/2 = 0.0325. That leaves 0.4675 times the content height as
				// the new y position.
				int __gridPageXOffset = Mathf.FloorToInt(p_currentPage / 9.0f);
				int __totalGridXOffset = Mathf.CeilToInt(_listThumbnailImages.Count / 9.0f);
				float __yCellSize = _thumbnailGrid.spacing.y / _scroll.content.rect.height;
				float __yTopPadding = _thumbnailGrid.padding.top / _scroll.content.rect.height;
				// When the first value is 0, the offset and the ratio are both zero, so the
				// content's y becomes 0.
				float __pageOffset = __gridPageXOffset != 0
					? (__gridPageXOffset * (__yCellSize * 3) + __yTopPadding) / 2
					: 0;

				float __toScrollAmount = ((float) __gridPageXOffset / (float) __totalGridXOffset) - __pageOffset;

				_scroll.content.transform.localPosition = new Vector2(_scroll.content.transform.localPosition.x,
					__toScrollAmount * _scroll.content.rect.height);

				//Enable Highlight
				SetThumbnailHighlight(true,
					_listThumbnailImages[p_currentPage].rectTransform.parent.transform.position);
			});
		}

		protected override Vector2 GetNormalSizePDFPage(float p_pageHeightToWidthRatio, Vector2 p_size)
		{
			// Thumbnails keep the page's aspect ratio at the full given height: a ratio of 1.4
			// with height 140 gives a width of 100.
			return new Vector2(p_size.y / p_pageHeightToWidthRatio, p_size.y);
		}

		#endregion

		#region THUMBNAIL CLICKS

		public void ListenToThumbnailEvents(System.Action<int> p_onThumbnailClickCallback)
		{
			_onThumbnailClickCallback = p_onThumbnailClickCallback;
			EnableScrolling();
		}

		public void ClearEvents()
		{
			_onThumbnailClickCallback = null;
			DisableScrolling();
		}

		public void FadeGrid(FadeType p_type, float p_time)
		{
			_thumbnailGrid.gameObject.SetActive(true);
			// The grid is activated first so the fade can be seen. The tween then runs the canvas
			// group's alpha from one minus the fade type's integer value to that value.
			_gridFadeTweenService.StartNewTween(1 - (int) p_type, (int) p_type, p_time, EaseType.LINEAR,
				p_value => _gridCanvasGroup.alpha = p_value, null, TweenLoopType.NONE, UpdateTimeType.UPDATE);
		}

		public RawImage GetSelectedThumbnailImage()
		{
			// The index changes only through clicks and in-range SelectThumbnail calls.
			return _listThumbnailImages[_currentThumbnail];
		}

		#endregion

		#region THUMBNAILS

		private GameObject CreateThumbnail()
		{
			GameObject __thumbnail = Instantiate(_thumbnailPrefab, _thumbnailGrid.transform);
			RawImage __thumbnailTexture = __thumbnail.transform.GetChild(1).GetComponent<RawImage>();
			_listThumbnailImages.Add(__thumbnailTexture);
			return __thumbnail;
		}

		/// <summary>
		/// Select a thumbnail from the position inside the PDF
		/// </summary>
		/// <param name="p_thumbnailIndex">The index of the thumbnail tha was selected.</param>
		public void SelectThumbnail(int p_thumbnailIndex)
		{
			// Out-of-range indices are ignored, which leaves the previous selection in place.
			if (_listThumbnailImages.Count > p_thumbnailIndex)
			{
				_currentThumbnail = p_thumbnailIndex;
			}
		}

		/// <summary>
		/// Hide a thumbnail in case the selected one has been reset.
		/// </summary>
		/// <param name="p_thumbnailIndex">The index of the thumbnail that we wish to hide.</param>
		public void HideThumbnail(int p_thumbnailIndex)
		{
			// Only the highlighted thumbnail's index hides the highlight; any other index does
			// nothing.
			if (_currentThumbnail == p_thumbnailIndex)
			{
				SetThumbnailHighlight(false);
			}
		}

		private void SetThumbnailHighlight(bool p_visibility, Vector3? p_position = null)
		{
			// Any running highlight fade is cancelled before the new one starts. The highlight's
			// active flag changes only when the fade completes.
			_highlightFadeTweenService.CancelTween();
			if (p_position != null)
			{
				_thumbnailHighlight.rectTransform.position = (Vector3) p_position;
			}

			FadeType __type = p_visibility ? FadeType.FADE_IN : FadeType.FADE_OUT;
			FadeThumbnail(__type, 0.125f, () =>
			{
				_thumbnailHighlight.gameObject.SetActive(p_visibility);
			});
		}

		private void FadeThumbnail(FadeType p_fadeType, float p_duration, System.Action p_onFinishedCallback = null)
		{
			_highlightFadeTweenService.CancelTween();
			// Alpha goes from one minus the fade type's integer value to that value.
			_highlightFadeTweenService.StartNewTween(1 - (int) p_fadeType, (int) p_fadeType, 0.125f, EaseType.LINEAR, p_value =>
				{
					SetThumbnailAlpha(p_value);
				},
				p_onFinishedCallback,
				TweenLoopType.NONE,
				UpdateTimeType.UPDATE);
		}

		private void SwitchThumbnailHighlight(Vector3 p_position, System.Action p_onFinishCallback)
		{
			// The highlight moves to the new cell only while it is fully faded out, then fades
			// back in before the caller's callback runs.
			FadeThumbnail(FadeType.FADE_OUT, 0.125f, () =>
			{
				_thumbnailHighlight.rectTransform.position = p_position;
				FadeThumbnail(FadeType.FADE_IN, 0.125f, p_onFinishCallback);
			});
		}

		private void SetThumbnailAlpha(float p_alpha)
		{
			Color __color = _thumbnailHighlight.color;
			__color.a = p_alpha;

			_thumbnailHighlight.color = __color;
		}

		#endregion
	}
}
