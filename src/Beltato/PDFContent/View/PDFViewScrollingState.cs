/*
 * Base for view states that scroll a ScrollRect's content vertically by dragging, plus a tweened
 * return to the top. A drag takes the vertical distance between its start and current points in
 * the content's local space and adds it to the content position captured when the drag began.
 * Dragging has an effect only after EnableScrolling. StateInitialize must run before tweened
 * resets or cancels, since it creates their tween service.
 */
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;
using Paroxe.PdfRenderer;
using Albeza;
using Albeza.TweenService;
using Action = System.Action;

namespace Beltato.PDFContent.View
{
	public class PDFViewScrollingState : PDFViewBaseState
	{
		protected void UpdateStartPosition()
		{
			// Anchor for HandleDrag; each drag offset is added to this stored position, not to the
			// content's live position.
			_pdfStartPosition = _scroll.content.transform.localPosition;
		}

		[Header("Scrolling Properties"), SerializeField]
		protected ScrollRect _scroll;

		private ITweenService _resetScrollTweenService;

		#region INTERACTIONS

		/// <summary>
		/// Enable scroll so it can move on-screen
		/// </summary>
		public void EnableScrolling()
		{
			_canScroll = true;
		}

		/// <summary>
		/// Disable scroll so it can not move on-screen.
		/// </summary>
		public void DisableScrolling()
		{
			_canScroll = false;
		}

		public void CancelScrollTweensAndTimers()
		{
			_resetScrollTweenService.CancelTween();
		}

		/// <summary>
		/// Do a tween returning to the start of the PDF Page.
		/// </summary>
		public void ResetScrollPosition(Action onFinishedScroll = null)
		{
			if (onFinishedScroll != null)
			{
				// Within 0.1 of the top (1 is the top of a ScrollRect), the callback runs at once
				// and the position snaps; for example, 0.95 gives a difference of 0.05. Otherwise
				// a 0.15 s tween runs, and the callback fires when it ends.
				if (Mathf.Abs(1 - _scroll.verticalNormalizedPosition) < 0.1f)
				{
					onFinishedScroll.Invoke();
					_scroll.verticalNormalizedPosition = 1;
				}
				else
				{
					_resetScrollTweenService.StartNewTween(_scroll.verticalNormalizedPosition, 1, 0.15f,
						EaseType.CUBIC_IN,
						p_position => _scroll.verticalNormalizedPosition = p_position, onFinishedScroll,
						TweenLoopType.NONE, UpdateTimeType.UPDATE);
				}
			}
			else
			{
				// Without a callback, the content snaps to the top with no tween.
				_scroll.verticalNormalizedPosition = 1f;
			}
		}

		private bool _canScroll = false;
		private Vector2 _pdfStartPosition;

		/// <summary>
		/// Handle the vertical scrolling on user's input
		/// </summary>
		public override void HandleDrag(Vector2 p_startingPos, Vector2 p_currentPos, Canvas p_canvas)
		{
			if (_canScroll)
			{
				Camera p_camera = p_canvas.worldCamera;
				Vector2 __localStartingPos = Vector2.zero;

				RectTransformUtility.ScreenPointToLocalPointInRectangle(_scroll.content,
					p_startingPos,
					p_camera, out __localStartingPos);

				Vector2 __localCurrentPos = Vector2.zero;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(_scroll.content,
					p_currentPos,
					p_camera, out __localCurrentPos);

				// Only the vertical difference is used, so a horizontal drag never moves the
				// content.
				float __verticalDif = __localCurrentPos.y - __localStartingPos.y;

				_scroll.content.transform.localPosition = _pdfStartPosition +
				                                          new Vector2(0, __verticalDif);
			}
		}

		public override void HandleStartDrag(Vector2 p_startingPos, Canvas p_pdfCanvas)
		{
			UpdateStartPosition();
		}

		#endregion

		#region STATE IMPLEMENTATIONS

		public override void StateInitialize()
		{
			_resetScrollTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
		}

		public override void StateOnEnable(PDFViewStateType p_fromStateType, params object[] p_enableParameter)
		{
		}

		public override void StateOnDisable()
		{
		}

		public override PDFViewStateType GetStateType()
		{
			return PDFViewStateType.LOADING;
		}

		#endregion
	}
}
