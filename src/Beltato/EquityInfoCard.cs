/*
 * Opens and closes the info card for an equity whose shape can be square or rectangular by time
 * step. Opening hides the real equity, puts a simple copy on the overlay layer at the same spot,
 * and animates the copy into the simple card toward the rectangle for the current, possibly
 * fractional, step. Closing animates the copy back to the saved position and square scale, then
 * restores the real equity and despawns the copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
	public class EquityInfoCard : PredefinedSecurityInfoCard
	{
		/// <summary>
		/// Null when the analysed security is not an Equity, so the methods below assume the card
		/// was opened on an Equity.
		/// </summary>
		private Equity _analysedEquity { get { return _analysedPredefinedSecurity as Equity; } }

		/// <summary>
		/// Square-shape size at the floored step; it is saved on open and used as the destination
		/// scale on close.
		/// </summary>
		private Vector3 _analysedEquityOriginalScale;

		protected override void ShowSecurityInfoCardAnimation(bool p_canDoTransactions, bool p_usePortfolioLeverage)
		{
			_analysedSecurity.gameObject.SetActive(false);
			_analysedSecurityOriginalPosition = _analysedSecurity.transform.position;
			// Splits a fractional step into its two neighbours and the fraction between them: 3.4
			// gives floor 3, ceil 4 and an interval of about 0.4, while 5 gives 5, 5 and 0.
			int __roundedFloorCurrentStep = Mathf.FloorToInt(_securityInfoAttributes.currentStep);
			int __roundedCeilCurrentStep = Mathf.CeilToInt(_securityInfoAttributes.currentStep);
			float __stepInterval = _securityInfoAttributes.currentStep - __roundedFloorCurrentStep;

			// Floor is used for both ends with a zero interval, so the saved size is the plain
			// square at the floored step, not a blend.
			_analysedEquityOriginalScale = _analysedEquity.GetSquaredShapeByStep(__roundedFloorCurrentStep, __roundedFloorCurrentStep, 0.0f);

			Vector3 __position = _analysedSecurityOriginalPosition;
			transform.position = __position;
			EnableInfoCard(true);
			SimplePredefinedSecurity __simpleEquity = _simpleCard.simpleSecurityFactory.SimpleSecurityFromSecurityType(_analysedSecurity.GetSecurityType());
			__simpleEquity.AInitializePredefined(_analysedPredefinedSecurity.GetPredefinedSecurityData(), _analysedSecurity.GetShapeScale().x, false, _analysedSecurity.GetSecurityColor());


			__simpleEquity.SetShapeSize(_analysedSecurity.GetShapeScale());
			__simpleEquity.HideSymbolText();

			// Values are read at the floored step only and stored in the RISK and RETURN slots,
			// which match the axes the simple card is initialised with below.
			float __analyzedxAxisValueByStep = _analysedSecurity.GetAxisValueByStep(_securityInfoAttributes.XAxisValueType, __roundedFloorCurrentStep);
			float __analyzedyAxisValueByStep = _analysedSecurity.GetAxisValueByStep(_securityInfoAttributes.YAxisValueType, __roundedFloorCurrentStep);

			__simpleEquity.SetAxisValue(Card.AxisValueType.RISK, __analyzedxAxisValueByStep);
			__simpleEquity.SetAxisValue(Card.AxisValueType.RETURN, __analyzedyAxisValueByStep);

			_listSimpleBusinessObject = new List<SimpleBusinessObject>();

			// The copy renders on the overlay layer while the card is open; CleanSimpleCard sets
			// it back to Default before despawning.
			AUtilities.SetLayerRecursively(__simpleEquity.gameObject, "3dOverlay");

			_listSimpleBusinessObject.Add(__simpleEquity);
			_simpleCard.AInitialize(_listSimpleBusinessObject, false, false, Card.AxisValueType.RISK, Card.AxisValueType.RETURN, _SimpleCardSize, true);
			_simpleCard.EnableDisableCardRenderer(false);

			// One entry per simple object, in list order: the simple card's local position as the
			// target, and the rectangle blended between the two neighbouring steps as the target
			// scale.
			List<Vector3> __listPositions = new List<Vector3>();
			List<Vector3> __listDestinationScale = new List<Vector3>();
			__listPositions.Add(_simpleCard.transform.localPosition);
			__listDestinationScale.Add(_analysedEquity.GetRectangularShapeByStep(__roundedFloorCurrentStep, __roundedCeilCurrentStep, __stepInterval));

			__simpleEquity.transform.position = __position;

			ShowSecurityInformationAnimation();
			StartShowInfoCardAnimationWithSimpleBO(__position,
													_listSimpleBusinessObject,
													__listPositions,
													__listDestinationScale,
													delegate ()
													{
														// The inactive real equity gets the same blended
														// rectangle only after opening ends, so it matches
														// the copy.
														_analysedEquity.ChangeRectangularShapeByStep(__roundedFloorCurrentStep, __roundedCeilCurrentStep, __stepInterval);
														if (onFinishedOpenInfoCard != null) onFinishedOpenInfoCard(_infoCardType);
													},
													delegate (float p_value)
													{
														if (onRequestSetInfoCardExitTriggerAlpha != null) onRequestSetInfoCardExitTriggerAlpha(p_value * ANIMATION_DURATION);
														SetAlpha(p_value);

														for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
														{
															// Each frame, each copy is rendered with the card
															// size shrunk by 0.5775 on x and y and its position
															// shifted left and down by half that, 0.28875.
															_listSimpleBusinessObject[i].UpdateGraphicsRendering(new Vector3(_securityInfoAttributes.cardSize.x - 0.5775f,
																																_securityInfoAttributes.cardSize.y - 0.5775f,
																																1),
																												_listSimpleBusinessObject[i].transform.position + new Vector3(-0.5775f * 0.5f,
																																											-0.5775f * 0.5f,
																																											0));
														}
													});
		}

		protected override void HideSecurityInfoCardAnimation(bool p_isCancel)
		{
			Vector3 __position = transform.localPosition;

			int __roundedFloorCurrentStep = Mathf.FloorToInt(_securityInfoAttributes.currentStep);

			(_listSimpleBusinessObject[0] as SimplePredefinedSecurity).HideSymbolText();

			List<Vector3> __listPositions = new List<Vector3>();
			List<Vector3> __listDestinationScale = new List<Vector3>();
			__listPositions.Add(_analysedSecurityOriginalPosition);
			__listDestinationScale.Add(_analysedEquityOriginalScale);

			StartCloseInfoCardAnimationWithSimpleBO(_analysedSecurityOriginalPosition,
													_listSimpleBusinessObject,
													__listPositions,
													__listDestinationScale,
													delegate ()
													{
														_closeButton.IsEnabled = false;
														_confirmButton.IsEnabled = false;
														_analysedSecurity.SetAlpha(1);
														_analysedSecurity.ShowSymbolText();
														// Restores the square at the floored step and a unit
														// local scale before reactivating, undoing the
														// rectangle applied when opening finished.
														_analysedEquity.ChangeSquaredShapeByStep(__roundedFloorCurrentStep, __roundedFloorCurrentStep, 0);
														_analysedSecurity.transform.localScale = new Vector3(1, 1, 1);
														_analysedSecurity.gameObject.SetActive(true);

														// The copy is despawned and the card disabled before
														// the close callback fires, so listeners see the
														// board already restored.
														CleanSimpleCard();
														EnableInfoCard(false);

														if (onFinishedCloseInfoCard != null) onFinishedCloseInfoCard(_infoCardType, CreateInfoCardLeaveAttributes(p_isCancel));
													},
													delegate (float p_value)
													{
														SetAlpha(p_value);
														HideSecurityInformationAnimation(p_value);

														if (onRequestSetInfoCardExitTriggerAlpha != null) onRequestSetInfoCardExitTriggerAlpha(p_value * ANIMATION_DURATION);

														for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
														{
															_listSimpleBusinessObject[i].UpdateGraphicsRendering(new Vector3(_securityInfoAttributes.cardSize.x - 0.5775f,
																																_securityInfoAttributes.cardSize.y - 0.5775f,
																																1),
																												_listSimpleBusinessObject[i].transform.position + new Vector3(-0.5775f * 0.5f,
																																											-0.5775f * 0.5f,
																																											0));
														}
													});
		}
	}
}
