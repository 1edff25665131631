/*
 * Lets the user size a new strategy portfolio before creating it. On open it reads the master
 * portfolio's unallocated cash for the current step and takes the strategy type from the
 * attributes. If that cash reaches the minimum it requests a securities preview; otherwise it
 * shows a not-enough-cash state. A percentage slider turns the master cash into _calculatedCash,
 * and a three-division risk slider sets the risk level. Both values go out through
 * onPressedCreatePortfolioButton when the contents or expert-mode button is pressed. Slider and
 * button handlers are attached only while those controls are activated, and tweens fade and type
 * out texts on open and close.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Albeza;

namespace Beltato{
	/// <summary>
	/// Reuses the base card's members, such as _showContentsButton, _numberSecuritiesText,
	/// _MinUnallocatedCash, the preview card and the tween services. The attributes given to
	/// OpenInfoCard must be CompeteCreateStrategyPortfolioInfoCardAttributes, because the accessor
	/// below casts to that type.
	/// </summary>
	public class CompeteCreateStrategyPortfolioInfoCard : CompetePortfolioInfoCard{
		// Percentage Nominal Slider
		[Header ("Percentage Nominal Slider")]
		[SerializeField] private TextMeshPro _percentageNominalInfoText;
		/// <summary>
		/// Shows the slider's whole-number percent followed by "%", or "0%" whenever the chosen
		/// cash falls below the minimum.
		/// </summary>
		[SerializeField] private TextMeshPro _percentageNominalValueText;
		/// <summary>
		/// The percentage of the master unallocated cash to put into the new portfolio;
		/// HandlePercentageChangedValue turns it into _calculatedCash.
		/// </summary>
		[SerializeField] private CustomSlider _percentageNominalSlider;

		// Risk Tolerance Slider
		[Header ("Risk Tolerance Slider")]
		[SerializeField] private TextMeshPro _riskToleranceInfoText;
		/// <summary>
		/// Shows "Low", "Medium" or "High" for risk divisions 1, 2 and 3.
		/// </summary>
		[SerializeField] private TextMeshPro _riskToleranceValueText;
		/// <summary>
		/// Its integer percent is the risk argument passed with onPressedCreatePortfolioButton.
		/// </summary>
		[SerializeField] private CustomSlider _riskToleranceSlider;

		// Buttons
		[Header ("Past Performance")]
		[SerializeField] private CompeteInfoCardButton _buttonPastPerformance;
		/// <summary>
		/// The past-performance button is only switched between activated and deactivated here; no
		/// press handler is attached to it.
		/// </summary>
		[SerializeField] private TextMeshPro _pastPerformanceTextRenderer;

		[Header ("Expert Mode")]
		[SerializeField] private TextMeshPro _expertModeTextRenderer;
		/// <summary>
		/// Pressing it while activated raises the create event, exactly like the contents button.
		/// </summary>
		[SerializeField] private CompeteInfoCardButton _buttonExpertMode;

		[Header ("User Preset")]
		[SerializeField] private TextMeshPro _userPresetTextRenderer;
		/// <summary>
		/// Starts deactivated, and ActivateCreateButtons leaves its state unchanged.
		/// </summary>
		[SerializeField] private CompeteInfoCardButton _buttonUserPreset;

		[Header ("Restriction Triggers")]
		[SerializeField] private FingerGestureListener _sliderRestrictionTrigger;
		/// <summary>
		/// Shares HandleTapReistrictionTrigger with the slider trigger.
		/// </summary>
		[SerializeField] private FingerGestureListener _buttonsRestrictionTrigger;

		[Header ("Hints References")]
		[SerializeField] protected Transform _slidersOutline;

		// Other
		[Header ("Other")]
		[SerializeField] private TextMeshPro _contentsInfoText;

		#region Variables
		/// <summary>
		/// Whole-number cash picked by the percentage slider, capped at _masterUnallocatedCash. It
		/// is recomputed on every slider change.
		/// </summary>
		private int _calculatedCash;
		/// <summary>
		/// Taken from the portfolio's listUnallocatedCash at the floor of the attributes'
		/// currentStep when the card opens.
		/// </summary>
		private float _masterUnallocatedCash;

		/// <summary>
		/// Stays MOMENTUM until OpenInfoCard copies the type from the attributes. It selects the
		/// card title and the preview cache to stop.
		/// </summary>
		private StrategyType _strategyType = StrategyType.MOMENTUM;

		/// <summary>
		/// Replaced only when a preview response carries a non-null list; otherwise the previous
		/// list is kept.
		/// </summary>
		private List<EquityPairPaginationObject> _listEquityPairPageData = new List<EquityPairPaginationObject> ();

		/// <summary>
		/// Reset on every open, set by either create button, and reported to listeners in the leave
		/// attributes when the card closes.
		/// </summary>
		private bool _createdPortfolio = false;
		#endregion

		#region Events
		/// <summary>
		/// Arguments are the strategy type, the risk slider's integer percent and _calculatedCash.
		/// </summary>
		public event Action < StrategyType, float, int > onPressedCreatePortfolioButton;
		public event Action onPressedUserPreset;
		#endregion

		#region Accessors
		/// <summary>
		/// Uses an "as" cast, so attributes of another type make this null and the member accesses
		/// in OpenInfoCard and UpdatePortfolioNameText throw.
		/// </summary>
		private CompeteCreateStrategyPortfolioInfoCardAttributes _competeCreatePortfolioAttributes {
			get {
				return _baseCompetePortfolioAttributes as CompeteCreateStrategyPortfolioInfoCardAttributes;
			}
		}
		#endregion


		#region Initializing Methods
		/// <summary>
		/// The base setup runs first. The trigger handlers are then attached and the triggers
		/// hidden, so they stay inert until ActivateRestrictionTriggers is called.
		/// </summary>
		public override void AInitialize () {
			base.AInitialize ();

			InitializeButtons ();
			InitializeSliders ();
			InitializeRestrictionTrigger ();
			DeactivateRestrictionTriggers ();
		}

		private void InitializeButtons () {
			_buttonPastPerformance.AInitialize ();
			// All four buttons start deactivated with no press handlers. ActivateCreateButtons
			// attaches handlers later, once enough cash is selected.
			_buttonPastPerformance.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
			_buttonExpertMode.AInitialize ();
			_buttonExpertMode.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
			_showContentsButton.AInitialize ();
			_showContentsButton.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
			_buttonUserPreset.AInitialize ();
			_buttonUserPreset.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
		}

		private void InitializeSliders () {
			_percentageNominalValueText.text = "0%";
			_riskToleranceValueText.text = "Low";
			// The starting text "0%" matches the slider's starting values set here.
			_percentageNominalSlider.AInitialize (0.0f, 0.0f, 100.0f);
			// Divisions 1 to 3 line up with the three labels in HandleRiskChangedDivision.
			_riskToleranceSlider.AInitialize (1, 3);
		}

		private void InitializeRestrictionTrigger () {
			_sliderRestrictionTrigger.AInitialize ();
			// Removing before adding keeps one subscription even if AInitialize runs more than
			// once.
			_sliderRestrictionTrigger.onFingerDown -= HandleTapReistrictionTrigger;
			_sliderRestrictionTrigger.onFingerDown += HandleTapReistrictionTrigger;
			_buttonsRestrictionTrigger.AInitialize ();
			_buttonsRestrictionTrigger.onFingerDown -= HandleTapReistrictionTrigger;
			_buttonsRestrictionTrigger.onFingerDown += HandleTapReistrictionTrigger;
		}

		/// <summary>
		/// Public so that outside code can block taps on the sliders and buttons.
		/// </summary>
		public void ActivateRestrictionTriggers () {
			_sliderRestrictionTrigger.gameObject.SetActive (true);
			_buttonsRestrictionTrigger.gameObject.SetActive (true);
		}

		public void DeactivateRestrictionTriggers () {
			_sliderRestrictionTrigger.gameObject.SetActive (false);
			_buttonsRestrictionTrigger.gameObject.SetActive (false);
		}

		/// <summary>
		/// Starts loading the preview only when the master cash reaches _MinUnallocatedCash.
		/// Otherwise it hides the handheld over 0.5 seconds and shows the not-enough-cash messages.
		/// </summary>
		private void HandleIfPortfolioHasCashToCreatePortfolio () {
			if (_masterUnallocatedCash >= _MinUnallocatedCash) {
				GetPortfolioPreviewData ("Loading Securities..");
			} else {
				HideHandheld (0.5f);
				_numberSecuritiesText.text = "Not Enough Cash";
				_contentsInfoText.text = "Not enough cash to create a new portfolio";
			}
		}
		#endregion

		#region Main Info Card Methods
		/// <summary>
		/// The base call takes its own default message, and the text set afterwards overwrites
		/// _contentsInfoText. p_loadingMsg appears only while ExternalDataManager reports a
		/// connection.
		/// </summary>
		protected override void GetPortfolioPreviewData (string p_loadingMsg = "Loading Securities..") {
			base.GetPortfolioPreviewData ();

			if (ExternalDataManager.instance.IsConnected) {
				_contentsInfoText.text = p_loadingMsg;
			} else {
				_contentsInfoText.text = "Not Available";
			}
		}

		protected override void InstantiatePortfolioPreviewSimpleObjects (CompetePaginationObject p_requestData) {
			base.InstantiatePortfolioPreviewSimpleObjects (p_requestData);

			// A null list in the response leaves the earlier equity-pair data in place.
			if (p_requestData.listEquityPairPageData != null) {
				_listEquityPairPageData = p_requestData.listEquityPairPageData;
			}
		}

		/// <summary>
		/// Writes the same summary into both texts. Security groups come first, then equities,
		/// joined by ", ". For example, 2 groups and 1 equity give "2 Security Groups, 1 Equity".
		/// </summary>
		protected override void UpdatePortfolioPreviewContentsTextsDetails () {
			_numberSecuritiesText.text = "";
			_contentsInfoText.text = "";

			int p_amount = 0;

			if (_dictPortfolioPreviewCardBusinessObjects.ContainsKey (SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP)) {
				if (_numberSecuritiesText.text != "") {
					_numberSecuritiesText.text += ", ";
				}
				if (_contentsInfoText.text != "") {
					_contentsInfoText.text += ", ";
				}

				p_amount = _dictPortfolioPreviewCardBusinessObjects [SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP].Count;
				if (p_amount == 1) {
					_numberSecuritiesText.text += p_amount.ToString () + " Security Group";
					_contentsInfoText.text += p_amount.ToString () + " Security Group";
				} else if (p_amount > 1) {
					_numberSecuritiesText.text += p_amount.ToString () + " Security Groups";
					_contentsInfoText.text += p_amount.ToString () + " Security Groups";
				} else if (!_dictPortfolioPreviewCardBusinessObjects.ContainsKey (SimpleBusinessObject.SimpleBusinessObjectType.EQUITY)) {
					_numberSecuritiesText.text += p_amount.ToString () + " No Securities";
					_contentsInfoText.text += p_amount.ToString () + " No Securities";
				}
			}

			if (_dictPortfolioPreviewCardBusinessObjects.ContainsKey (SimpleBusinessObject.SimpleBusinessObjectType.EQUITY)) {
				if (_numberSecuritiesText.text != "") {
					_numberSecuritiesText.text += ", ";
				}

				if (_contentsInfoText.text != "") {
					_contentsInfoText.text += ", ";
				}

				p_amount = _dictPortfolioPreviewCardBusinessObjects [SimpleBusinessObject.SimpleBusinessObjectType.EQUITY].Count;
				// Only a count of exactly 1 takes the singular; 0 equities read "0 Equities".
				if (p_amount == 1) {
					_numberSecuritiesText.text += p_amount.ToString () + " Equity";
					_contentsInfoText.text += p_amount.ToString () + " Equity";
				} else {
					_numberSecuritiesText.text += p_amount.ToString () + " Equities";
					_contentsInfoText.text += p_amount.ToString () + " Equities";
				}
			}
		}

		/// <summary>
		/// Drops the preview at once with no fade, stops pending backend requests and clears the
		/// preview card.
		/// </summary>
		private void CancelPortfolioPreviewCardLoading () {
			HideHandheld (0.0f);
			_numberSecuritiesText.text = "Not Enough Cash";
			BeltatoBackend.instance.CompeteManager.StopAllAsyncRequest ();
			ClearPortfolioPreviewCard ();
		}

		/// <summary>
		/// Runs for each opened card. It disables the create buttons, then sets the slider to 10
		/// before calling the percentage handler. The order matters because the handler reads the
		/// slider rather than its argument. If 10% of the master cash reaches the minimum, the
		/// handler turns the create buttons back on.
		/// </summary>
		protected override void UpdateInformationForAnalysedPortfolio (bool p_canEditConents, CompositeIndexSerializedData p_benchmarkCompositeIndexData, params object[] p_args) {
			DeactivateCreateButtons ();
			_unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + _masterUnallocatedCash.ToString ("0.00");
			_percentageNominalSlider.SetSliderValue (10.0f);
			HandlePercentageChangedValue (10.0f);

			AlbezaDebug.Log (DebugTagType.COMPETE_INFO_CARD, "MasterUnnalocatedCash: " + _masterUnallocatedCash);
			AlbezaDebug.Log (DebugTagType.COMPETE_INFO_CARD, "CalculatePercentage: " + 10.0f);

			UpdatePortfolioNameText ();
			// A portfolio that does not exist yet has no history, so every metric column shows
			// "-".
			_informationPanel.GetLine (InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetFirstColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetSecondColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.GAIN).SetFirstColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.GAIN).SetSecondColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.PERIODIC_RETURN).SetFirstColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.PERIODIC_RETURN).SetSecondColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.RISK).SetFirstColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.RISK).SetSecondColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.SHARPE_RATIO).SetFirstColumnValue ("-");
			_informationPanel.GetLine (InfoCardInformationLine.LineType.SHARPE_RATIO).SetSecondColumnValue ("-");
			EmptyAlphaAndBetaText ();
		}

		protected override void UpdatePortfolioNameText () {
			base.UpdatePortfolioNameText();

			// A strategy type not listed here keeps the title set by the base call, and the
			// numbering suffix is still appended.
			switch (_strategyType) {
				case StrategyType.ACCRUAL:
					_portfolioNameText.text = "Create Accrual Portfolio";
					break;
				case StrategyType.AD_HOC:
					_portfolioNameText.text = "Create Freeform Portfolio";
					break;
				case StrategyType.F_SCORE:
					_portfolioNameText.text = "Create F Score Portfolio";
					break;
				case StrategyType.MOMENTUM:
					_portfolioNameText.text = "Create Momentum Portfolio";
					break;
				case StrategyType.PAIRS_TRADING:
					_portfolioNameText.text = "Create Pairs Trading Portfolio";
					break;
				case StrategyType.VALUE_INVESTING:
					_portfolioNameText.text = "Create Value Investing Portfolio";
					break;
			}

			// The suffix is the number of existing portfolios of this type plus one. For example,
			// 2 momentum portfolios give "Create Momentum Portfolio - 3", and a type missing from
			// the dictionary gives "- 1".
			if (_competeCreatePortfolioAttributes.dictPortfoliosAmount.ContainsKey (_strategyType)) {
				_portfolioNameText.text += " - " + (_competeCreatePortfolioAttributes.dictPortfoliosAmount [_strategyType] + 1);
			} else {
				_portfolioNameText.text += " - 1";
			}
		}

		public override void SetAlpha (float p_alpha) {
			base.SetAlpha (p_alpha);

			// Each text keeps its RGB and takes only the new alpha.
			_percentageNominalInfoText.color = new Color (_percentageNominalInfoText.color.r, _percentageNominalInfoText.color.g, _percentageNominalInfoText.color.b, p_alpha);
			_percentageNominalValueText.color = new Color (_percentageNominalValueText.color.r, _percentageNominalValueText.color.g, _percentageNominalValueText.color.b, p_alpha);
			_riskToleranceInfoText.color = new Color (_riskToleranceInfoText.color.r, _riskToleranceInfoText.color.g, _riskToleranceInfoText.color.b, p_alpha);
			_riskToleranceValueText.color = new Color (_riskToleranceValueText.color.r, _riskToleranceValueText.color.g, _riskToleranceValueText.color.b, p_alpha);
			_contentsInfoText.color = new Color (_contentsInfoText.color.r, _contentsInfoText.color.g, _contentsInfoText.color.b, p_alpha);
			_buttonExpertMode.SetAlpha (p_alpha);
			_buttonPastPerformance.SetAlpha (p_alpha);
			_buttonUserPreset.SetAlpha (p_alpha);
			_percentageNominalSlider.SetAlpha (p_alpha);
			_riskToleranceSlider.SetAlpha (p_alpha);
		}
		#endregion

		#region Animation Methods
		/// <summary>
		/// The order of steps matters. The master cash and the strategy type must be set before the
		/// cash check and UpdateInformationForAnalysedPortfolio, which read them. The name and cash
		/// texts stay hidden until ShowPortfolioInformationAnimation shows them again.
		/// </summary>
		public override void OpenInfoCard (InfoCardAttributes p_attributes) {
			base.OpenInfoCard (p_attributes);

			_analysedPortfolio = (Portfolio) _competeCreatePortfolioAttributes.businessObject;
			_informationPanel.DoTextAnimation (0.0f);
			_createdPortfolio = false;
			_portfolioNameText.gameObject.SetActive (false);
			_portfolioCashText.gameObject.SetActive (false);
			_unnalocatedCashValueText.gameObject.SetActive (false);
			transform.localScale = Vector3.one;
			// currentStep is floored to an index, so a step of 2.7 reads listUnallocatedCash[2].
			_masterUnallocatedCash = _analysedPortfolio.GetPortfolioData ().listUnallocatedCash [Mathf.FloorToInt (_competeCreatePortfolioAttributes.currentStep)];
			_strategyType = _competeCreatePortfolioAttributes.StrategyType;
			HandleIfPortfolioHasCashToCreatePortfolio ();
			// The exit trigger starts fully transparent and fades in with the open animation.
			onRequestSetInfoCardExitTriggerAlpha?.Invoke (0.0f);
			UpdateInformationForAnalysedPortfolio (true, null);
			StartOpenInfoCardAnimation (_analysedPortfolio);
		}

		private void StartOpenInfoCardAnimation (Portfolio p_portfolio) {
			// Places the card at z = -1, the same point the show animation starts from.
			transform.position = -Vector3.forward;
			EnableInfoCard (true);
			Vector3 __targetScale = Vector3.one;
			ShowPortfolioInformationAnimation ();

			// On each tween step, the alpha and scale follow p_value from 0 to 1. The exit trigger
			// gets p_value times ANIMATION_DURATION.
			StartShowInfoCardAnimation (-Vector3.forward, () => {
				onFinishedOpenInfoCard?.Invoke (_infoCardType);
			}, (float p_value) => {
				SetAlpha (p_value);
				transform.localScale = __targetScale * p_value;
				onRequestSetInfoCardExitTriggerAlpha?.Invoke (p_value * ANIMATION_DURATION);
			});
		}

		public override void ShowPortfolioInformationAnimation () {
			_portfolioNameText.gameObject.SetActive (true);
			_portfolioCashText.gameObject.SetActive (true);
			_unnalocatedCashValueText.gameObject.SetActive (true);
			// Copies the finished strings first, because the tween below writes shortened versions
			// back into the same texts.
			string __portfolioNameString = _portfolioNameText.text;
			string __portfolioValueString = _portfolioCashText.text;
			string __portfolioUnnalocatedCashValueString = _unnalocatedCashValueText.text;

			_showHideInfoTweenService.StartNewTween (
				0.0f,
				1.0f,
				ANIMATION_DURATION,
				EaseType.LINEAR,
				(float p_value) => {
					// Types the text out in step with the tween. For a 25-character name at
					// p_value 0.5, floor(12.5) = 12 characters show; at 1.0 the whole string is
					// restored.
					var curLength = Mathf.FloorToInt (p_value * __portfolioNameString.Length);
					_portfolioNameText.text = curLength < __portfolioNameString.Length ? __portfolioNameString.Remove (curLength) : __portfolioNameString;
					_portfolioNameText.color = new Color (_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);

					curLength = Mathf.FloorToInt (p_value * __portfolioValueString.Length);
					_portfolioCashText.text = curLength < __portfolioValueString.Length ? __portfolioValueString.Remove (curLength) : __portfolioValueString;
					_portfolioCashText.color = new Color (_portfolioCashText.color.r, _portfolioCashText.color.g, _portfolioCashText.color.b, p_value);

					_informationPanel.DoTextAnimation (p_value);
				},
				() => {
					// When the reveal ends, the sliders become usable only if there is enough
					// cash. Otherwise the sliders and the create buttons stay off.
					if (_masterUnallocatedCash >= _MinUnallocatedCash) {
						ActivateSliders ();
					} else {
						DeactivateSliders ();
						DeactivateCreateButtons ();
					}
				},
				TweenLoopType.NONE,
				UpdateTimeType.UPDATE
			);
		}

		/// <summary>
		/// Tells listeners whether a create button was pressed during this opening, together with
		/// the cancel flag.
		/// </summary>
		protected override InfoCardLeaveAttributes CreateInfoCardLeaveAttributes (bool p_isCancel) {
			return new CompeteCreateStrategyPortfolioInfoCardLeaveAttributes{
				businessObject = _analysedBusinessObject,
					isCancel = p_isCancel,
					createdPortfolio = _createdPortfolio
			};
		}

		/// <summary>
		/// Stops the preview caching for the current strategy type before the base close starts the
		/// hide animation.
		/// </summary>
		public override void CloseInfoCard (bool p_isCancel = false) {
			BeltatoBackend.instance.CompeteManager.StopCacheCreatePortfolioPreview (_strategyType);
			base.CloseInfoCard (p_isCancel);
		}

		protected override void StartHideInfoCardAnimation (bool p_isCancel) {
			// The close animation starts from wherever the card currently sits.
			Vector3 __startPosition = transform.localPosition;
			Vector3 __targetScale = Vector3.one;
			HidePortfolioInformationAnimation ();

			StartCloseInfoCardAnimation (__startPosition, () => {
				EnableInfoCard (false);
				onFinishedCloseInfoCard?.Invoke (_infoCardType, CreateInfoCardLeaveAttributes (p_isCancel));
			}, (float p_value) => {
				transform.localScale = __targetScale * p_value;
				SetAlpha (p_value);
				onRequestSetInfoCardExitTriggerAlpha?.Invoke (p_value * ANIMATION_DURATION);
			});
		}

		/// <summary>
		/// Stops backend requests and the preview tween, and disables all inputs, before fading.
		/// The fade starts from the name text's current alpha, so a card closed halfway through
		/// opening fades from its current level. The preview card is cleared only if it had loaded.
		/// </summary>
		protected override void HidePortfolioInformationAnimation () {
			BeltatoBackend.instance.CompeteManager.StopAllAsyncRequest ();
			_showPreviewContentsTweenService.CancelTween ();
			if (IsTimeOutEnabled ()) {
				DisableTimeOut (ANIMATION_DURATION);
			}
			DeactivateButtons ();
			DeactivateSliders ();
			HideHandheld (ANIMATION_DURATION);

			_showHideInfoTweenService.StartNewTween (
				_portfolioNameText.color.a,
				0.0f,
				ANIMATION_DURATION,
				EaseType.CUBIC_IN,
				(float p_value) => {
					if (_portfolioPreviewCard.HasLoadedContents ()) {
						_portfolioPreviewCard.SetAlpha (p_value);
					}
					_portfolioNameText.color = new Color (_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);
					_portfolioCashText.color = new Color (_portfolioCashText.color.r, _portfolioCashText.color.g, _portfolioCashText.color.b, p_value);
					_informationPanel.SetTextAlpha (p_value);
					_numberSecuritiesText.color = new Color (_numberSecuritiesText.color.r, _numberSecuritiesText.color.g, _numberSecuritiesText.color.b, p_value);
					_unnalocatedCashValueText.color = new Color (_unnalocatedCashValueText.color.r, _unnalocatedCashValueText.color.g, _unnalocatedCashValueText.color.b, p_value);
				},
				() => {
					if (_portfolioPreviewCard.HasLoadedContents ()) {
						ClearPortfolioPreviewCard ();
					}
				},
				TweenLoopType.NONE,
				UpdateTimeType.UPDATE
			);
		}
		#endregion

		#region Elements Management
		/// <summary>
		/// Passing true turns on the sliders and the create buttons but not past performance.
		/// Passing false also turns off the past-performance button.
		/// </summary>
		public void EnableInputs (bool p_value) {
			if (p_value) {
				ActivateSliders ();
				ActivateCreateButtons ();
			} else {
				DeactivateSliders ();
				DeactivateButtons ();
				DeactivateCreateButtons ();
			}
		}

		/// <summary>
		/// Each handler is removed before it is added, so repeated activation never fires a handler
		/// twice.
		/// </summary>
		private void ActivateSliders () {
			_riskToleranceSlider.SetCurrentState (CustomSlider.CustomSliderState.ACTIVATED);
			_percentageNominalSlider.SetCurrentState (CustomSlider.CustomSliderState.ACTIVATED);
			_riskToleranceSlider.onChangedDivision -= HandleRiskChangedDivision;
			_riskToleranceSlider.onChangedDivision += HandleRiskChangedDivision;
			_riskToleranceSlider.onFinishedSliding -= HandleRiskSliderFinishedSliding;
			_riskToleranceSlider.onFinishedSliding += HandleRiskSliderFinishedSliding;
			_percentageNominalSlider.onChangedValue -= HandlePercentageChangedValue;
			_percentageNominalSlider.onChangedValue += HandlePercentageChangedValue;
			_percentageNominalSlider.onFinishedSliding -= HandlePercentateNominalFinishedSliding;
			_percentageNominalSlider.onFinishedSliding += HandlePercentateNominalFinishedSliding;
		}

		/// <summary>
		/// Detaches every slider handler, so moving a deactivated slider updates no text or cash.
		/// </summary>
		private void DeactivateSliders () {
			_riskToleranceSlider.SetCurrentState (CustomSlider.CustomSliderState.DEACTIVATED);
			_percentageNominalSlider.SetCurrentState (CustomSlider.CustomSliderState.DEACTIVATED);
			_riskToleranceSlider.onChangedDivision -= HandleRiskChangedDivision;
			_riskToleranceSlider.onFinishedSliding -= HandleRiskSliderFinishedSliding;
			_percentageNominalSlider.onChangedValue -= HandlePercentageChangedValue;
			_percentageNominalSlider.onFinishedSliding -= HandlePercentateNominalFinishedSliding;
		}

		private void ActivateButtons () {
			_buttonPastPerformance.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.ACTIVATED);
		}

		private void DeactivateButtons () {
			_buttonPastPerformance.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
		}

		/// <summary>
		/// Attaches handlers to the contents and expert-mode buttons and activates both. The
		/// user-preset handler is only removed here.
		/// </summary>
		private void ActivateCreateButtons () {
			_showContentsButton.onButtonPress -= HandleEditContentsButton;
			_showContentsButton.onButtonPress += HandleEditContentsButton;
			_showContentsButton.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.ACTIVATED);
			_buttonExpertMode.onButtonPress -= HandleExpertModeButton;
			_buttonUserPreset.onButtonPress -= HandleUsePresetButton;
			_buttonExpertMode.onButtonPress += HandleExpertModeButton;
			_buttonExpertMode.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.ACTIVATED);
		}

		/// <summary>
		/// Removes all three press handlers, then deactivates the buttons.
		/// </summary>
		private void DeactivateCreateButtons () {
			_showContentsButton.onButtonPress -= HandleEditContentsButton;
			_buttonExpertMode.onButtonPress -= HandleExpertModeButton;
			_buttonUserPreset.onButtonPress -= HandleUsePresetButton;
			_showContentsButton.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
			_buttonExpertMode.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
			_buttonUserPreset.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
		}

		/// <summary>
		/// Forwards to onPressedUserPreset whenever this handler is attached to the user-preset
		/// button.
		/// </summary>
		private void HandleUsePresetButton (FingerUpEvent p_fingerUpEvent) {
			onPressedUserPreset?.Invoke ();
		}

		/// <summary>
		/// Marks the card as having created a portfolio, so the leave attributes report it.
		/// </summary>
		private void HandleExpertModeButton (FingerUpEvent p_fingerUpEvent) {
			_createdPortfolio = true;
			onPressedCreatePortfolioButton?.Invoke (_strategyType, _riskToleranceSlider.GetCurrentPercentInt (), _calculatedCash);
		}

		/// <summary>
		/// Identical to the expert-mode handler: it sends the same strategy, risk and cash values.
		/// </summary>
		private void HandleEditContentsButton (FingerUpEvent p_fingerUpEvent) {
			_createdPortfolio = true;
			onPressedCreatePortfolioButton?.Invoke (_strategyType, _riskToleranceSlider.GetCurrentPercentInt (), _calculatedCash);
		}
		#endregion

		#region Connection Methods
		/// <summary>
		/// Runs when the user releases the slider. Below the minimum it snaps the slider to 0,
		/// shows the not-enough-cash texts and disables the create buttons. Otherwise it refreshes
		/// the contents texts and enables the create buttons.
		/// </summary>
		private void HandlePercentateNominalFinishedSliding () {
			if (_calculatedCash < _MinUnallocatedCash) {
				_percentageNominalValueText.text = "0%";
				_portfolioCashText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + "0";
				_contentsInfoText.text = "Select more nominal percentage to create a Portfolio.";
				_percentageNominalSlider.SetSliderValue (0.0f);
				_numberSecuritiesText.text = "Not Enough Cash";
				// Checking the contents button's state avoids repeating the deactivation when the
				// buttons are already off.
				if (_showContentsButton.GetCurrentState () == CompeteInfoCardButton.CompeteButtonState.ACTIVATED) {
					DeactivateCreateButtons ();
				}
				return;
			}

			if (_portfolioPreviewCard.HasLoadedContents ()) {
				UpdatePortfolioPreviewContentsTextsDetails ();
			} else {
				_numberSecuritiesText.text = "Loading Securities..";
				_contentsInfoText.text = "";
			}

			if (_showContentsButton.GetCurrentState () == CompeteInfoCardButton.CompeteButtonState.DEACTIVATED) {
				ActivateCreateButtons ();
			}
		}

		private void HandleRiskSliderFinishedSliding () {
			// Recomputes the cash texts once the risk slider is released. The percentage handler
			// reads the slider, not this argument.
			HandlePercentageChangedValue (_percentageNominalSlider.GetCurrentPercentInt ());
		}

		/// <summary>
		/// Divisions outside 1 to 3 leave the label unchanged.
		/// </summary>
		private void HandleRiskChangedDivision (int p_division) {
			switch (p_division) {
				case 1:
					_riskToleranceValueText.text = "Low";
					break;

				case 2:
					_riskToleranceValueText.text = "Medium";
					break;

				case 3:
					_riskToleranceValueText.text = "High";
					break;
			}
		}

		/// <summary>
		/// Recomputes _calculatedCash and every cash text from the current slider percent. For
		/// example, a master cash of 2345.6 at 40% gives round(938.24) = 938. The remaining text
		/// then shows round(2345.6) - 938 = 1408.
		/// </summary>
		private void HandlePercentageChangedValue (float p_value) {
			_percentageNominalValueText.text = _percentageNominalSlider.GetCurrentPercentInt () + "%";
			_calculatedCash = Mathf.RoundToInt (_masterUnallocatedCash * (_percentageNominalSlider.GetCurrentPercentInt () / 100.0f));
			// With its lower bound equal to the value itself, this clamp only caps the cash at
			// _masterUnallocatedCash.
			_calculatedCash = Mathf.RoundToInt (Mathf.Clamp (_calculatedCash, _calculatedCash, _masterUnallocatedCash));

			if (_calculatedCash >= _MinUnallocatedCash) {
				// The "###,###,###,###" format groups thousands and drops decimals, so 12345 shows
				// as "12,345".
				_portfolioCashText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + _calculatedCash.ToString ("###,###,###,###");
				_unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + _masterUnallocatedCash.ToString ("0.00");

				if (_portfolioPreviewCard.HasLoadedContents ()) {
					UpdatePortfolioPreviewContentsTextsDetails ();
				} else {
					_numberSecuritiesText.text = "Loading Securities..";
					_contentsInfoText.text = "";
				}

				if (_showContentsButton.GetCurrentState () == CompeteInfoCardButton.CompeteButtonState.DEACTIVATED) {
					ActivateCreateButtons ();
				}
			} else {
				// Below the minimum, the slider and every cash text are reset to zero, and the
				// create buttons are turned off if they were on.
				_percentageNominalSlider.SetSliderValue (0.0f);
				_percentageNominalValueText.text = "0%";
				_unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + _masterUnallocatedCash.ToString ("0.00");
				_portfolioCashText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + "0";
				_contentsInfoText.text = "Select more nominal percentage to create a Portfolio.";
				_numberSecuritiesText.text = "Not Enough Cash";
				if (_showContentsButton.GetCurrentState () == CompeteInfoCardButton.CompeteButtonState.ACTIVATED) {
					DeactivateCreateButtons ();
				}
			}

			if (_calculatedCash < _MinUnallocatedCash) {
				// A custom "#" format renders zero as an empty string, so a zero master cash is
				// formatted as "0.00" instead.
				string p_unnalocatedCashValueText = _masterUnallocatedCash == 0.0f ? _masterUnallocatedCash.ToString ("0.00") : _masterUnallocatedCash.ToString ("###,###,###,###");
				_unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + p_unnalocatedCashValueText;
			} else if (_calculatedCash == Mathf.RoundToInt (_masterUnallocatedCash)) {
				_unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + "0";
			} else {
				string p_unnalocatedCashValueText = (Mathf.RoundToInt (_masterUnallocatedCash) - _calculatedCash).ToString ("###,###,###,###");
				_unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + p_unnalocatedCashValueText;
			}

			AdjustUnnalocatedCashHeaderTextPosition ();
		}

		/// <summary>
		/// Shared by both restriction triggers.
		/// </summary>
		private void HandleTapReistrictionTrigger (FingerDownEvent p_fingerDownEvent) {
			onTapRestrictionTrigger?.Invoke ();
		}
		#endregion

		#region Accessing Methods
		public Vector2 GetSlidersOutlineDimension () {
			// Treats the outline's lossyScale as its world-space width and height. It projects the
			// top-right and bottom-left corners, at z = 0, through Camera.main to screen pixels.
			Vector2 __upRightPoint = Camera.main.WorldToScreenPoint (new Vector3 (_slidersOutline.position.x + _slidersOutline.lossyScale.x / 2.0f, _slidersOutline.position.y + _slidersOutline.lossyScale.y / 2.0f));
			Vector2 __downLeftPoint = Camera.main.WorldToScreenPoint (new Vector3 (_slidersOutline.position.x - _slidersOutline.lossyScale.x / 2.0f, _slidersOutline.position.y - _slidersOutline.lossyScale.y / 2.0f));

			// The difference between the two projected corners gives the outline's size in screen
			// pixels.
			float __width = __upRightPoint.x - __downLeftPoint.x;
			float __height = __upRightPoint.y - __downLeftPoint.y;
			return new Vector2 (__width, __height);
		}

		public Vector3 GetSlidersOutlinePosition () {
			return _slidersOutline.position;
		}
		#endregion

		#region Change States
		/// <summary>
		/// Maps a 0-to-1 tolerance onto divisions 1 to N by truncating a lerp. With 3 divisions,
		/// 0.5 gives 2 ("Medium"), 0.99 gives 2.98, which truncates to 2, and only 1.0 reaches 3.
		/// The label is updated here directly.
		/// </summary>
		public void SetRiskTolerance (float p_riskTolerance) {
			float __maxValue = _riskToleranceSlider.GetNumbersOfDivision ();
			int __index = (int) Mathf.Lerp (1, __maxValue, p_riskTolerance);
			_riskToleranceSlider.SetCurrentDivision (__index);
			HandleRiskChangedDivision (__index);
		}
		#endregion

		#region Clean Methods & Events
		/// <summary>
		/// Detaches slider handlers and stops this strategy's preview caching before the base
		/// cleanup.
		/// </summary>
		public override void Clean () {
			DeactivateSliders ();
			DeactivateButtons ();
			BeltatoBackend.instance.CompeteManager.StopCacheCreatePortfolioPreview (_strategyType);
			base.Clean ();
		}

		protected override void CleanEvents () {
			base.CleanEvents ();
			// Drops every outside subscriber to this card's two events.
			onPressedCreatePortfolioButton = null;
			onPressedUserPreset = null;
		}

		protected override void CleanConnectionEvents () {
			// Connection cleanup for this card clears only the base cache requests.
			base.CleanCacheRequests ();
		}
		#endregion
	}
}
