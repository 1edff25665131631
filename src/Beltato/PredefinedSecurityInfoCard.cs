/*
 * Info card for a predefined security: it shows a simple copy of the security on a card and adds
 * symbol, company name, shares and price labels to the base card's labels. Opening deactivates the
 * real security, saves its position, builds the copy on the overlay layer and runs
 * ShowSecurityInformationAnimation, which types each label in character by character while fading
 * it in and finally sets the buttons' state. Closing fades the labels with
 * HideSecurityInformationAnimation and moves the copy back, then reactivates the real security and
 * despawns the copy. The SetAlpha override makes the four extra labels follow the base card's
 * alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using Beltato.Extensions.TextMesh3D;

namespace Beltato
{
	public class PredefinedSecurityInfoCard : SecurityInfoCard
	{
		/// <summary>
		/// Null when the analysed security is not a PredefinedSecurity; the symbol update and the
		/// open path dereference it directly.
		/// </summary>
		protected PredefinedSecurity _analysedPredefinedSecurity { get { return _analysedSecurity as PredefinedSecurity; } }

		#region Equity Info Card

		/// <summary>
		/// Labels owned by this card; the overrides below repeat every base alpha or colour change
		/// on them.
		/// </summary>
		[Header("Equity Info Card Texts")]
		[SerializeField] protected TextMesh _symbolText;
		[SerializeField] protected TextMesh _companyNameText;
		[SerializeField] protected TextMesh _sharesText;
		[SerializeField] protected TextMesh _priceText;

		protected override void ShowSecurityInfoCardAnimation(bool p_canDoTransactions, bool p_usePortfolioLeverage)
		{
			// The real security is hidden first and its world position saved; closing returns the
			// copy there and reactivates the real one.
			_analysedSecurity.gameObject.SetActive(false);
			_analysedSecurityOriginalPosition = _analysedSecurity.transform.position;
			// Axis values are read at the floored step, so a step of 2.7 uses step 2.
			int __roundedFloorCurrentStep = Mathf.FloorToInt(_securityInfoAttributes.currentStep);

			Vector3 __position = _analysedSecurityOriginalPosition;
			transform.position = __position;
			EnableInfoCard(true);
			// The factory picks the copy's class from the security type; the copy is initialised
			// with the real security's data, x scale and colour, then given its full shape scale.
			SimplePredefinedSecurity __simpleEquity = _simpleCard.simpleSecurityFactory.SimpleSecurityFromSecurityType(_analysedSecurity.GetSecurityType());
			__simpleEquity.AInitializePredefined(_analysedPredefinedSecurity.GetPredefinedSecurityData(), _analysedSecurity.GetShapeScale().x, false, _analysedSecurity.GetSecurityColor());

			__simpleEquity.SetShapeSize(_analysedSecurity.GetShapeScale());

			float __analyzedxAxisValueByStep = _analysedSecurity.GetAxisValueByStep(_securityInfoAttributes.XAxisValueType, __roundedFloorCurrentStep);
			float __analyzedyAxisValueByStep = _analysedSecurity.GetAxisValueByStep(_securityInfoAttributes.YAxisValueType, __roundedFloorCurrentStep);

			// Whatever axis types the card is configured for, the values go into the RISK and
			// RETURN slots, which match the simple card's axes below.
			__simpleEquity.SetAxisValue(Card.AxisValueType.RISK, __analyzedxAxisValueByStep);
			__simpleEquity.SetAxisValue(Card.AxisValueType.RETURN, __analyzedyAxisValueByStep);

			_listSimpleBusinessObject = new List<SimpleBusinessObject>();

			// Overlay layer while the card is open; CleanSimpleCard puts it back on Default before
			// despawning.
			AUtilities.SetLayerRecursively(__simpleEquity.gameObject, "3dOverlay");

			_listSimpleBusinessObject.Add(__simpleEquity);
			_simpleCard.AInitialize(_listSimpleBusinessObject, false, false, Card.AxisValueType.RISK, Card.AxisValueType.RETURN, _SimpleCardSize, true);
			_simpleCard.EnableDisableCardRenderer(false);

			List<Vector3> __listPositions = new List<Vector3>();
			List<Vector3> __listDestinationScale = new List<Vector3>();
			// One target position per simple object, in list order; this card passes no scale list
			// to the animation.
			__listPositions.Add(_simpleCard.transform.localPosition);

			// The copy starts at the real security's saved position, so the motion begins where
			// the real one stood.
			__simpleEquity.transform.position = __position;

			// The label animation starts before the card animation and runs on its own tween
			// service.
			ShowSecurityInformationAnimation();
			StartShowInfoCardAnimationWithSimpleBO(__position,
													_listSimpleBusinessObject,
													__listPositions,
													null,
													delegate ()
													{
														if (onFinishedOpenInfoCard != null) onFinishedOpenInfoCard(_infoCardType);
													},
													delegate (float p_value)
													{
														// Per frame, the exit trigger gets the progress
														// times ANIMATION_DURATION, the card fades with the
														// raw value, and each copy is re-rendered.
														if (onRequestSetInfoCardExitTriggerAlpha != null) onRequestSetInfoCardExitTriggerAlpha(p_value * ANIMATION_DURATION);
														SetAlpha(p_value);

														for (int i = 0; i < _listSimpleBusinessObject.Count; i++)
														{
															// The render area is the card size minus 0.5775 on x
															// and y, offset left and down by half that, 0.28875,
															// from the copy's position.
															_listSimpleBusinessObject[i].UpdateGraphicsRendering(new Vector3(_securityInfoAttributes.cardSize.x - 0.5775f,
																																_securityInfoAttributes.cardSize.y - 0.5775f,
																																1),
																												_listSimpleBusinessObject[i].transform.position + new Vector3(-0.5775f * 0.5f,
																																											-0.5775f * 0.5f,
																																											0));
														}
													});
		}

		/// <summary>
		/// After the base hides its labels, the four extra labels get zero alpha while keeping
		/// their colour.
		/// </summary>
		protected override void HideSecurityInformationInstant()
		{
			base.HideSecurityInformationInstant();
			_sharesText.color = new Color(_sharesText.color.r, _sharesText.color.g, _sharesText.color.b, 0);
			_priceText.color = new Color(_priceText.color.r, _priceText.color.g, _priceText.color.b, 0);
			_symbolText.color = new Color(_symbolText.color.r, _symbolText.color.g, _symbolText.color.b, 0);
			_companyNameText.color = new Color(_companyNameText.color.r, _companyNameText.color.g, _companyNameText.color.b, 0);
		}

		/// <summary>
		/// Closing fades the labels and the card on each frame and animates the copy back to the
		/// position saved at open.
		/// </summary>
		protected override void HideSecurityInfoCardAnimation(bool p_isCancel)
		{
			Vector3 __position = transform.localPosition;
			int __roundedFloorCurrentStep = Mathf.FloorToInt(_securityInfoAttributes.currentStep);

			(_listSimpleBusinessObject[0] as SimplePredefinedSecurity).HideSymbolText();

			List<Vector3> __listPositions = new List<Vector3>();
			List<Vector3> __listDestinationScale = new List<Vector3>();
			__listPositions.Add(_analysedSecurityOriginalPosition);

			StartCloseInfoCardAnimationWithSimpleBO(_analysedSecurityOriginalPosition,
													_listSimpleBusinessObject,
													__listPositions,
													null,	
													delegate ()
													{
														// Restore order: buttons off; the real security at
														// full alpha with its symbol and unit scale, then
														// reactivated; the copy despawned and the card
														// disabled; only then the close callback, with leave
														// attributes built from p_isCancel.
														_closeButton.IsEnabled = false;
														_confirmButton.IsEnabled = false;
														_analysedSecurity.SetAlpha(1);
														_analysedSecurity.ShowSymbolText();
														_analysedSecurity.transform.localScale = new Vector3(1, 1, 1);
														_analysedSecurity.gameObject.SetActive(true);

														CleanSimpleCard();
														EnableInfoCard(false);

														if (onFinishedCloseInfoCard != null) onFinishedCloseInfoCard(_infoCardType, CreateInfoCardLeaveAttributes(p_isCancel));
													},
													delegate (float p_value)
													{
														// HideSecurityInformationAnimation fades the labels
														// with the same value that SetAlpha applies to the
														// card.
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

		/// <summary>
		/// Refreshes the base information, then the four extra labels from the current step's data.
		/// </summary>
		protected override void UpdateInformationForAnalysedSecurity()
		{
			base.UpdateInformationForAnalysedSecurity();
			UpdateSymbolTextForAnalysedSecurity();
			UpdateCompanyNameTextForAnalysedSecurity();
			UpdateSharesTextForAnalysedSecurity();
			UpdatePriceTextForAnalysedSecurity();
		}

		private void UpdateSymbolTextForAnalysedSecurity()
		{
			string _symbol = _analysedPredefinedSecurity.GetPredefinedSecurityData().displaySymbol;
			// A null display symbol is shown as an empty label.
			if (_symbol == null)
			{
				_symbol = "";
			}	
			_symbolText.text = _symbol;
		}

		private void UpdateCompanyNameTextForAnalysedSecurity()
		{
			// The renderer is switched on before writing, and the company name is wrapped at width
			// 40 by the TextMesh extension.
			_companyNameText.GetComponent<Renderer>().enabled = true;
			_companyNameText.WrapText(_analysedSecurity.GetSecurityData().companyName, 40);
		}

		private void UpdateSharesTextForAnalysedSecurity()
		{
			_sharesText.GetComponent<Renderer>().enabled = true;
			// Shares outstanding at the floored step, shown in whole millions: 2,345,678,000
			// becomes 2345.678, which rounds to "Shares 2346 m.".
			float __shares = _analysedSecurity.GetSecurityData().listSharesOutstanding[Mathf.FloorToInt(_securityInfoAttributes.currentStep)];
			_sharesText.text = "Shares " + Mathf.RoundToInt(__shares / 1000000) + " m.";
		}

		private void UpdatePriceTextForAnalysedSecurity()
		{
			_priceText.GetComponent<Renderer>().enabled = true;
			// Close price at the floored step with two decimals after the user's currency symbol,
			// so 12.5 is shown as the symbol followed by "12.50".
			float __price = _analysedSecurity.GetSecurityData().listClosePrice[Mathf.FloorToInt(_securityInfoAttributes.currentStep)];
			_priceText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + __price.ToString("0.00");
		}

		/// <summary>
		/// Fades in every label over ANIMATION_DURATION with a linear tween from 0 to 1, then
		/// enables the buttons and decides whether confirm is allowed.
		/// </summary>
		protected void ShowSecurityInformationAnimation()
		{
			_analysedSecurity.transform.position = _analysedSecurityOriginalPosition;

			// The full texts are captured before the tween because each frame overwrites the
			// labels with a shorter prefix of them.
			string __marketCapString = _marketCapText.text;
			string __sharesString = _sharesText.text;
			string __returnString = _returnText.text;
			string __priceString = _priceText.text;
			string __symbolString = _symbolText.text;
			string __companyNameString = _companyNameText.text;

			_closeButton.gameObject.SetActive(true);
			_confirmButton.gameObject.SetActive(true);
			// The return indicator starts transparent and is faded in below only when the
			// unrealized gain is nonzero.
			_returnIndicatorRenderer.material.color = new Color(_returnIndicatorRenderer.material.color.r, _returnIndicatorRenderer.material.color.g, _returnIndicatorRenderer.material.color.b, 0);

			_showHideInfoLabelsTweenService.StartNewTween(0,
														1,
														ANIMATION_DURATION,
														EaseType.LINEAR,
														delegate (float p_value)
														{
															SetCreditsLeftTextAlpha(p_value);

															// Typewriter effect: the prefix length is
															// floor(progress × length), so a 13-character text
															// at 0.5 shows its first 6 characters, and the whole
															// text is kept once the prefix would reach its full
															// length.
															int __trimLength = Mathf.FloorToInt(p_value * __marketCapString.Length);
															_marketCapText.text = (__trimLength < __marketCapString.Length) ? __marketCapString.Remove(__trimLength) : __marketCapString;
															_marketCapText.color = new Color(_marketCapText.color.r, _marketCapText.color.g, _marketCapText.color.b, p_value);

															__trimLength = Mathf.FloorToInt(p_value * __sharesString.Length);
															_sharesText.text = (__trimLength < __sharesString.Length) ? __sharesString.Remove(__trimLength) : __sharesString;
															_sharesText.color = new Color(_sharesText.color.r, _sharesText.color.g, _sharesText.color.b, p_value);

															__trimLength = Mathf.FloorToInt(p_value * __returnString.Length);
															_returnText.text = (__trimLength < __returnString.Length) ? __returnString.Remove(__trimLength) : __returnString;
															_returnText.color = new Color(_returnText.color.r, _returnText.color.g, _returnText.color.b, p_value);

															__trimLength = Mathf.FloorToInt(p_value * __priceString.Length);
															_priceText.text = (__trimLength < __priceString.Length) ? __priceString.Remove(__trimLength) : __priceString;
															_priceText.color = new Color(_priceText.color.r, _priceText.color.g, _priceText.color.b, p_value);

															__trimLength = Mathf.FloorToInt(p_value * __symbolString.Length);
															_symbolText.text = (__trimLength < __symbolString.Length) ? __symbolString.Remove(__trimLength) : __symbolString;
															_symbolText.color = new Color(_symbolText.color.r, _symbolText.color.g, _symbolText.color.b, p_value);

															__trimLength = Mathf.FloorToInt(p_value * __companyNameString.Length);
															// The company name goes through WrapText with the
															// same width, 40, used when it is set, so partial
															// names wrap the same way.
															_companyNameText.WrapText((__trimLength < __companyNameString.Length) ? __companyNameString.Remove(__trimLength) : __companyNameString, 40);
															_companyNameText.color = new Color(_companyNameText.color.r, _companyNameText.color.g, _companyNameText.color.b, p_value);

															_openTilesValueText.color = new Color(_openTilesValueText.color.r, _openTilesValueText.color.g, _openTilesValueText.color.b, p_value);
															_unrealizedGainLossText.color = new Color(_unrealizedGainLossText.color.r, _unrealizedGainLossText.color.g, _unrealizedGainLossText.color.b, p_value);
															_longText.color = new Color(_longText.color.r, _longText.color.g, _longText.color.b, p_value);
															_shortText.color = new Color(_shortText.color.r, _shortText.color.g, _shortText.color.b, p_value);
															_shortOpenTilesValueText.color = new Color(_shortOpenTilesValueText.color.r, _shortOpenTilesValueText.color.g, _shortOpenTilesValueText.color.b, p_value);
															_longOpenTilesValueText.color = new Color(_longOpenTilesValueText.color.r, _longOpenTilesValueText.color.g, _longOpenTilesValueText.color.b, p_value);
															_gridLong.SetAlpha(p_value);
															_gridShort.SetAlpha(p_value);


															// Button fades go through the material's _Alpha
															// float rather than its colour.
															_closeButton.GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);
															_confirmButton.GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);


															if (_unrealizedGain != 0)
															{
																_returnIndicatorRenderer.material.color = new Color(_returnIndicatorRenderer.material.color.r, _returnIndicatorRenderer.material.color.g, _returnIndicatorRenderer.material.color.b, p_value);
															}

														},
														delegate ()
														{
															// Buttons become tappable only after the fade-in
															// ends.
															_closeButton.IsEnabled = true;
															_confirmButton.IsEnabled = true;

															// When credits and leverage are checked, confirm is
															// disabled if other trades plus owned tiles times
															// GridTileValue exceed three times the current
															// market cap; for example 100 + 5 × 20 = 200 against
															// 3 × 60 = 180 disables it.
															if (_doesCheckCreditsAndLeverage)
															{
																// The long grid is tested first, and the short grid
																// only when no long tiles are owned; with neither,
																// confirm is enabled.
																if (_gridLong.CurrentOwnedTiles > 0)
																{
																	if (_totalFromOtherTrades + _gridLong.CurrentOwnedTiles * GridTileValue > _currentMarketCap * 3)
																	{
																		DisableConfirmButton();
																	}
																	else
																	{
																		EnableConfirmButton(false);
																	}
																}
	

																else if (_gridShort.CurrentOwnedTiles > 0)
																{
																	if (_totalFromOtherTrades + _gridShort.CurrentOwnedTiles * GridTileValue > _currentMarketCap * 3)
																	{
																		DisableConfirmButton();
																	}
																	else
																	{
																		EnableConfirmButton(false);
																	}
																}


																else
																{
																	EnableConfirmButton(false);
																}
															}
															else
															{
																EnableConfirmButton(false);
															}
														},
														Albeza.TweenLoopType.NONE,
														Albeza.UpdateTimeType.UPDATE);
		}

		/// <summary>
		/// Sets every label, grid and button to the given alpha at once; the close animation calls
		/// it on each frame.
		/// </summary>
		protected void HideSecurityInformationAnimation(float p_value)
		{
			SetCreditsLeftTextAlpha(p_value);
			// The leverage warning is faded only when credits are checked and the card is out of
			// credits.
			if (_doesCheckCreditsAndLeverage && _isOutOfCredits)
			{
				SetLeverageWarningAlpha(p_value);
			}
			_marketCapText.color = new Color(_marketCapText.color.r, _marketCapText.color.g, _marketCapText.color.b, p_value);
			_sharesText.color = new Color(_sharesText.color.r, _sharesText.color.g, _sharesText.color.b, p_value);
			_returnText.color = new Color(_returnText.color.r, _returnText.color.g, _returnText.color.b, p_value);
			_priceText.color = new Color(_priceText.color.r, _priceText.color.g, _priceText.color.b, p_value);
			_symbolText.color = new Color(_symbolText.color.r, _symbolText.color.g, _symbolText.color.b, p_value);
			_companyNameText.color = new Color(_companyNameText.color.r, _companyNameText.color.g, _companyNameText.color.b, p_value);

			_longText.color = new Color(_longText.color.r, _longText.color.g, _longText.color.b, p_value);
			_shortText.color = new Color(_shortText.color.r, _shortText.color.g, _shortText.color.b, p_value);
			_openTilesValueText.color = new Color(_openTilesValueText.color.r, _openTilesValueText.color.g, _openTilesValueText.color.b, p_value);
			_unrealizedGainLossText.color = new Color(_unrealizedGainLossText.color.r, _unrealizedGainLossText.color.g, _unrealizedGainLossText.color.b, p_value);
			_shortOpenTilesValueText.color = new Color(_shortOpenTilesValueText.color.r, _shortOpenTilesValueText.color.g, _shortOpenTilesValueText.color.b, p_value);
			_longOpenTilesValueText.color = new Color(_longOpenTilesValueText.color.r, _longOpenTilesValueText.color.g, _longOpenTilesValueText.color.b, p_value);
			_gridLong.SetAlpha(p_value);
			_gridShort.SetAlpha(p_value);

			_closeButton.GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);
			_confirmButton.GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);


			// As on open, the return indicator is left untouched when the unrealized gain is zero.
			if (_unrealizedGain != 0)
			{
				_returnIndicatorRenderer.material.color = new Color(_returnIndicatorRenderer.material.color.r, _returnIndicatorRenderer.material.color.g, _returnIndicatorRenderer.material.color.b, p_value);
			}
		}

		#endregion

		protected override void InitializeInformationRendering()
		{
			base.InitializeInformationRendering();
			// The extra labels take the mode-adjusted label colour at zero alpha, so they stay
			// invisible until an animation or SetAlpha raises them.
			Color __initialColor = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode();
			_priceText.color = new Color(__initialColor.r, __initialColor.g, __initialColor.b, 0.0f);
			_sharesText.color = new Color(__initialColor.r, __initialColor.g, __initialColor.b, 0.0f);
			_symbolText.color = new Color(__initialColor.r, __initialColor.g, __initialColor.b, 0.0f);
			_companyNameText.color = new Color(__initialColor.r, __initialColor.g, __initialColor.b, 0.0f);
		}

		public override void SetAlpha(float p_alpha)
		{
			base.SetAlpha(p_alpha);
			_symbolText.color = new Color(_symbolText.color.r, _symbolText.color.g, _symbolText.color.b, p_alpha);
			_companyNameText.color = new Color(_companyNameText.color.r, _companyNameText.color.g, _companyNameText.color.b, p_alpha);
			_sharesText.color = new Color(_sharesText.color.r, _sharesText.color.g, _sharesText.color.b, p_alpha);
			_priceText.color = new Color(_priceText.color.r, _priceText.color.g, _priceText.color.b, p_alpha);
		}

		public override void Clean()
		{
			base.Clean();
		}

		/// <summary>
		/// Only the first simple object is handled: it is set back to the Default layer and
		/// despawned through the factory before the base cleanup runs. A null or empty list goes
		/// straight to the base.
		/// </summary>
		protected override void CleanSimpleCard()
		{
			if (_listSimpleBusinessObject != null)
			{
				if (_listSimpleBusinessObject.Count > 0)
				{
					SimpleSecurity __simpleSecurity = _listSimpleBusinessObject[0] as SimpleSecurity;
					AUtilities.SetLayerRecursively(__simpleSecurity.gameObject, "Default");
					_simpleCard.simpleSecurityFactory.DespawnSimpleSecurity(__simpleSecurity);
				}
			}

			base.CleanSimpleCard();
		}
	}
}
