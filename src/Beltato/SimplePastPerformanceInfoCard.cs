/*
 * Shows a single past-performance business object in the info card. Opening hides the chosen
 * object, spawns a pooled copy of it parented to the card and fills the card from the object's
 * performance data. It then animates the copy into the strategy icon while the copy fades out and
 * the card fades in. Closing plays the reverse, despawns the copy, shows the original again and
 * clears the card's state, so CloseInfoCard depends on an earlier OpenSimpleInfoCard.
 */
using Beltato.Static;
using System.Collections.Generic;
using UnityEngine;
using Albeza;

namespace Beltato
{
	public class SimplePastPerformanceInfoCard : SimpleInfoCard
	{
		/// <summary>
		/// Holds the pooled copy spawned on open; only index 0 is used, and the list is emptied on
		/// close.
		/// </summary>
		private List<SimpleBusinessObject> _listSimpleBO = null;

		public override void SetInteractable(bool p_value)
		{
			base.SetInteractable(p_value);
		}

		protected override void UpdatePorftolioNameText(UserPerformanceVO p_userPerformanceVO)
		{
			// The header shows the play date as year-month-day instead of a portfolio name.
			string portfolioNameText = p_userPerformanceVO.datePlayed.ToString("yyyy-MM-dd");
			_portfolioNameText.text = portfolioNameText;
		}

		protected override void UpdatePopupInformation(UserPerformanceVO p_userPerformanceVO)
		{
			base.UpdatePopupInformation(p_userPerformanceVO);
		}


		/// <summary>
		/// Order matters: OpenInfoCard creates the tween services the animation needs, and
		/// _strategyType must be set before UpdatePopupInformation because UpdateLogo reads it.
		/// </summary>
		public void OpenSimpleInfoCard(PastPerformanceBO p_simpleBusinessObject, StrategyType p_strategyType)
		{
			OpenInfoCard();

			if (onStartOpenInfoCard != null)
			{
				onStartOpenInfoCard();
			}

			_isOpened = true;
			_analysedSimpleBO = p_simpleBusinessObject;

			_strategyType = p_strategyType;
			UpdatePopupInformation(_analysedSimpleBO.GetBusinessObjectUserPerformanceVO());

			StartOpenSimpleInfoCardAnimation();
		}

		private void StartOpenSimpleInfoCardAnimation()
		{
			// The original is hidden and stands still while a pooled copy at its position does the
			// moving, so the original can simply be shown again on close.
			_analysedSimpleBO.gameObject.SetActive(false);

			Vector3 __analysedBOStartPosition = _analysedSimpleBO.transform.position;
			// The card starts at the object's position; the show tween then overwrites its local
			// position on each update, starting from this same vector.
			transform.position = __analysedBOStartPosition;

			EnableInfoCard(true);

			_listSimpleBO = new List<SimpleBusinessObject>();

			PastPerformanceBO __listSimpleBusinessObject = PoolManager.Instance.Spawn<PastPerformanceBO>(PoolManager.PoolType.PAST_PERFORMANCE_BO);
			__listSimpleBusinessObject.AInitialize(_analysedSimpleBO.GetBusinessObjectUserPerformanceVO());
			__listSimpleBusinessObject.transform.SetParent(transform);
			__listSimpleBusinessObject.transform.position = _analysedSimpleBO.transform.position;

			_listSimpleBO.Add(__listSimpleBusinessObject);

			List<Vector3> __listSimpleBOFinalTweenPositionComponents = new List<Vector3>();
			__listSimpleBOFinalTweenPositionComponents.Add(_investmentStrategyIcon.transform.position);

			List<Vector3> __listSimpleBOFinalTweenScaleComponents = new List<Vector3>();
			__listSimpleBOFinalTweenScaleComponents.Add(Vector3.one);

			if (_closeButton != null)
			{
				// The close button stays disabled while the card opens and is enabled again in the
				// finish callback.
				_closeButton.IsEnabled = false;
				_closeButtonIconMaterial.enabled = true;
			}

			StartShowInfoCardAnimationWithSimpleBO(__analysedBOStartPosition, _listSimpleBO, __listSimpleBOFinalTweenScaleComponents,
			() =>
			{
				if (_closeButton != null)
				{
					_closeButton.IsEnabled = true;
				}
				_listSimpleBO[0].gameObject.SetActive(false);

				if (onFinishOpenInfoCard != null)
				{
					onFinishOpenInfoCard();
				}
			},
			__Value =>
			{
				// Crossfade: the copy fades out as the card fades in. At the end the copy is fully
				// transparent and is deactivated.
				_listSimpleBO[0].SetAlpha(1.0f - __Value);

				SetAlpha(__Value);
			});
		}

		public override void CloseInfoCard()
		{
			if (onStartCloseInfoCard != null)
			{
				onStartCloseInfoCard();
			}

			StartCloseInfoCardAnimation();
		}

		/// <summary>
		/// The copy is reactivated and tweened back to the original's position and local scale. The
		/// finish callback then hides the card, shows the original, returns the copy to the pool
		/// and resets the open state.
		/// </summary>
		private void StartCloseInfoCardAnimation()
		{
			List<Vector3> __listSimpleBOFinalTweenPositionComponents = new List<Vector3>();
			__listSimpleBOFinalTweenPositionComponents.Add(_analysedSimpleBO.transform.position);

			List<Vector3> __listSimpleBOFinalTweenScaleComponents = new List<Vector3>();
			__listSimpleBOFinalTweenScaleComponents.Add(_analysedSimpleBO.transform.localScale);

			_listSimpleBO[0].gameObject.SetActive(true);

			StartCloseInfoCardAnimationWithSimpleBO(_analysedSimpleBO.transform.position, _listSimpleBO, __listSimpleBOFinalTweenPositionComponents, __listSimpleBOFinalTweenScaleComponents,
			() =>
			{
				EnableInfoCard(false);
				_analysedSimpleBO.gameObject.SetActive(true);
				// After this, GetPastPerformanceBusinessObject returns null until the card is
				// opened again.
				_analysedSimpleBO = null;

				for (int i = 0; i < _listSimpleBO.Count; i++)
				{
					PoolManager.Instance.Despawn(PoolManager.PoolType.PAST_PERFORMANCE_BO, _listSimpleBO[i].gameObject);
				}

				_listSimpleBO.Clear();
				_isOpened = false;

				if (onFinishCloseInfoCard != null)
				{
					onFinishCloseInfoCard();
				}
			},
			__Value =>
			{
				// Progress falls from 1 to 0 here, so the copy's alpha rises from 0 to 1 while the
				// card fades out.
				_listSimpleBO[0].SetAlpha(1.0f - __Value);

				SetAlpha(__Value);
			});
		}


		public override void SetAlpha(float p_alpha)
		{
			base.SetAlpha(p_alpha);
		}


		public PastPerformanceBO GetPastPerformanceBusinessObject()
		{
			// The cast holds because OpenSimpleInfoCard only ever stores a PastPerformanceBO; the
			// result is null while the card is closed.
			return (PastPerformanceBO)_analysedSimpleBO;
		}
	}
}
