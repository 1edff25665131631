/*
 * Drives the info card for one sub-portfolio in compete mode. Opening moves the card to the
 * portfolio's position, fills in the name, cash and contents texts, and reveals them with a
 * typing-and-fade tween. A slider sets the portfolio's share of a nominal total, which is the
 * master's unallocated cash plus this portfolio's initial cash at the current step. Every slider
 * move recomputes the market value and remaining master cash shown on the card, and turns
 * Apply/Cancel on or off. Apply raises onPressedApplyChanges with the chosen cash, or
 * onClosePortfolioRequest when the slider is at 0. The slider handler depends on
 * _masterUnallocatedCash, _initialCash, _initialSliderValue and _minimumNominalPercentate being
 * set first, which UpdateInformationForAnalysedPortfolio does on each open.
 */
using System;
using System.Collections.Generic;
using Albeza;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
	public class CompeteSubPortfolioInfoCard : CompetePortfolioInfoCard
	{
		/// <summary>
		/// Raised by Apply with the portfolio's unique ID and the selected cash, rounded to a whole
		/// number.
		/// </summary>
		public event Action <string, float> onPressedApplyChanges;
		/// <summary>
		/// Raised by Apply with the portfolio's unique ID when the slider percentage is 0 or less.
		/// </summary>
		public event Action <string> onClosePortfolioRequest;

		[Header("Percentage Nominal Slider")]
		[SerializeField] private TextMeshPro _percentageNominalInfoText;
		[SerializeField] private TextMeshPro _percentageNominalValueText;
		[SerializeField] private CustomSlider _percentageNominalSlider;

		[Header("Risk Tolerance")]
		[SerializeField] private TextMeshPro _riskToleranceInfoText;
		[SerializeField] private TextMeshPro _riskToleranceValueText;

		[Header("Apply/Cancel Buttons")]
		[SerializeField] private CompeteInfoCardButton _buttonCancel;
		[SerializeField] private CompeteInfoCardButton _buttonApplyChanges;

		[Header("Restriction Trigger")]
		[SerializeField] private FingerGestureListener _restrictionTriggerFingerGesture;

		[Header("Other")]
		[SerializeField] private TextMeshPro _contentsInfoText;
		[SerializeField] private SpriteRenderer _helpIconRenderer;

		/// <summary>
		/// Read from the analysed portfolio's data on each update, so the name text reflects the
		/// portfolio being shown.
		/// </summary>
		private StrategyType _strategyType = StrategyType.MOMENTUM;
		/// <summary>
		/// Replaced only when the preview request carries a non-null list, so a null list keeps the
		/// previous one.
		/// </summary>
		private List <EquityPairPaginationObject> _listEquityPairPageData = new List <EquityPairPaginationObject> ();

		/// <summary>
		/// When false, the sliders and Apply/Cancel stay inactive and the restriction trigger is
		/// shown instead.
		/// </summary>
		private bool _canEditContents = true;

		/// <summary>
		/// Lowest allowed slider percentage: the step's total long plus total short, as a share of
		/// the nominal total.
		/// </summary>
		private float _minimumNominalPercentate;
		/// <summary>
		/// The master portfolio's unallocated cash at the current step, taken from p_args[0] on
		/// each update.
		/// </summary>
		private float _masterUnallocatedCash;
		/// <summary>
		/// Slider percentage at open; a slider value that rounds to the same whole number counts as
		/// "no change".
		/// </summary>
		private float _initialSliderValue;
		/// <summary>
		/// This portfolio's initial cash at the current step; it forms part of the nominal total.
		/// </summary>
		private float _initialCash;

		/// <summary>
		/// Set true just before the first slider update on open. It is cleared by that update or
		/// when the close animation finishes.
		/// </summary>
		private bool _firstTimeOpeningInfoCard;

		private CompetePortfolioInfoCardAttributes _competePortfolioAttributes
		{
			// Uses an as-cast, so it yields null if the base attributes are of another type.
			get { return this._baseCompetePortfolioAttributes as CompetePortfolioInfoCardAttributes; }
		}

		public override void AInitialize()
		{
			// Base set-up runs first. The card then starts with the restriction trigger hidden
			// until an update decides whether editing is allowed.
			base.AInitialize ();

			InitializeButtons ();
			InitializeSliders ();
			InitializeRestrictionTrigger ();
			DeactivateRestrictionTriggers ();
		}

		void InitializeButtons()
		{
			// Cancel is subscribed and active here, but UpdateInformationForAnalysedPortfolio
			// deactivates it on each open. It only comes back when the slider moves away from its
			// initial value.
			this._buttonCancel.AInitialize ();
			this._buttonCancel.textRenderer.text = "Cancel";
			// Removing before adding keeps a single subscription when initialization runs more
			// than once.
			this._buttonCancel.onButtonPress -= HandleOnButtonPressedCancel;
			this._buttonCancel.onButtonPress += HandleOnButtonPressedCancel;
			this._buttonCancel.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.ACTIVATED);
			this._buttonApplyChanges.AInitialize ();
			this._showContentsButton.AInitialize ();
		}

		void InitializeSliders()
		{        
			this._percentageNominalValueText.text = "0%";
			this._riskToleranceValueText.text = "Custom";
			// Resets the slider to 0 within a 0–100 range. DeactivateSliders calls this, so
			// deactivating also clears the slider and its labels.
			this._percentageNominalSlider.AInitialize (0f, 0f, 100f);
		}

		void InitializeRestrictionTrigger()
		{
			this._restrictionTriggerFingerGesture.AInitialize ();
		}

		protected override void InstantiatePortfolioPreviewSimpleObjects (CompetePaginationObject p_requestData)
		{
			base.InstantiatePortfolioPreviewSimpleObjects (p_requestData);
			if (p_requestData.listEquityPairPageData != null)
			{
				this._listEquityPairPageData = p_requestData.listEquityPairPageData;
			}
		}

		protected override void UpdatePortfolioPreviewContentsTextsDetails ()
		{
			// Builds a summary such as "2 Security Groups, 3 Equities" from the per-type counts of
			// preview objects. Parts are joined with ", " only when text is already present.
			this._numberSecuritiesText.text = "";

			int count = 0;
			if (this._dictPortfolioPreviewCardBusinessObjects.ContainsKey (SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP))
			{
				if (this._numberSecuritiesText.text != "")
				{
					this._numberSecuritiesText.text += ", ";
				}

				count = this._dictPortfolioPreviewCardBusinessObjects [SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP].Count;
				// One group gives the singular form and more give the plural. A count of zero adds
				// group text only when there is no equity entry.
				if (count == 1)
					this._numberSecuritiesText.text += count.ToString () + " Security Group";
				else if (count > 1)
					this._numberSecuritiesText.text += count.ToString () + " Security Groups";
				else if (!this._dictPortfolioPreviewCardBusinessObjects.ContainsKey (SimpleBusinessObject.SimpleBusinessObjectType.EQUITY))
					this._numberSecuritiesText.text += count.ToString () + " No Securities";
			}
			if (this._dictPortfolioPreviewCardBusinessObjects.ContainsKey (SimpleBusinessObject.SimpleBusinessObjectType.EQUITY))
			{
				if (this._numberSecuritiesText.text != "")
				{
					this._numberSecuritiesText.text += ", ";
				}

				count = this._dictPortfolioPreviewCardBusinessObjects [SimpleBusinessObject.SimpleBusinessObjectType.EQUITY].Count;
				// Any count other than 1, including 0, uses the plural "Equities".
				if (count == 1)
					this._numberSecuritiesText.text += count.ToString () + " Equity";
				else
					this._numberSecuritiesText.text += count.ToString () + " Equities";
			}

			// The same summary is shown in the contents text. HandlePercentageChangedValue later
			// swaps it for the custom-changes message or restores it.
			this._contentsInfoText.text = this._numberSecuritiesText.text;
		}

		protected override void UpdateInformationForAnalysedPortfolio (bool p_canEditContents, CompositeIndexSerializedData p_benchmarkCompositeIndexData, params object[] p_args)
		{
            // Read before the base update, so any name built during it uses this portfolio's
            // strategy.
            this._strategyType = this._analysedPortfolio.GetPortfolioData().investmentStrategy;
			this._canEditContents = p_canEditContents;
            base.UpdateInformationForAnalysedPortfolio (p_canEditContents, p_benchmarkCompositeIndexData, p_args);
			this.UpdatePortfolioNameText ();
			this.UpdateShowContentText ();
			this.UpdateAlphaAndBetaText ();
            // Editable portfolios hide the restriction trigger. Non-editable ones show it so that
            // taps are reported through onTapRestrictionTrigger.
            if (p_canEditContents)
            {
                DeactivateRestrictionTriggers();
            }
            else
            {
                ActivateRestrictionTriggers();
            }
            // p_args[0] must be a boxed float, as StartOpenInfoCardAnimation passes it; any other
            // boxed type makes this unboxing cast throw.
            this._masterUnallocatedCash = (float)p_args[0];
			// Must run after _masterUnallocatedCash is stored, because both the percentage maths
			// and the slider handler read it.
			SetInitialSliderParameters (_masterUnallocatedCash);
			// Leaves Apply/Cancel inactive on open, whatever the slider handler called from
			// SetInitialSliderParameters switched on.
			DeactivateApplyChangesButtons ();
		}

        void SetInitialSliderParameters (float p_masterUnallocatedCash)
		{
			// The minimum is zeroed first, so the handler call below does not snap the slider
			// before the real minimum is known.
			SetMinimumNominalPercentage(0);
            Portfolio _portfolio = _analysedPortfolio;
            // currentStep is floored to index the per-step lists. For example, a step of 2.7 reads
            // entry 2.
            _initialCash = _portfolio.GetPortfolioData().listInitialCash[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)];
			// Share of the nominal total held by this portfolio. With initial cash 20000 and
			// master unallocated 80000, this gives 20000 / 100000 × 100 = 20.
			float __calculatePercentage = ((_initialCash / (p_masterUnallocatedCash + _initialCash)) * 100f);
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "InitialCash: " + _initialCash);
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "MasterUnnalocatedCash: " + p_masterUnallocatedCash);
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "CalculatePercentage: " + __calculatePercentage);
            _initialSliderValue = __calculatePercentage;
			_percentageNominalSlider.SetSliderValue (__calculatePercentage);
            // Runs the handler once by hand so the cash texts match the starting slider value.
            // _firstTimeOpeningInfoCard is still true here, so the float percentage is used.
            HandlePercentageChangedValue(__calculatePercentage);
            float __totalLongOfStep = _portfolio.GetPortfolioData().listTotalLong[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)];
            float __totalShortOfStep = _portfolio.GetPortfolioData().listTotalShort[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)];
			// Cash already committed to holdings, as a percentage of the same nominal total. A
			// long of 5000 and a short of 5000 over 100000 give 10.
			float __minimunPercentage = (((__totalLongOfStep + __totalShortOfStep) / (p_masterUnallocatedCash + _initialCash)) * 100f);
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "TotalLong: " + __totalLongOfStep);
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "TotalShort: " + __totalShortOfStep);
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "MinimunPercentage: " + __minimunPercentage);
            // Set last, so it only affects later slider moves.
            SetMinimumNominalPercentage(__minimunPercentage);
		}

		void SetMinimumNominalPercentage(float p_newMinimumNominalPercentate)
		{
			_minimumNominalPercentate = p_newMinimumNominalPercentate;
		}

		protected void UpdateShowContentText()
		{
			this._showContentsText.text = "Show Contents";
		}

		protected override void UpdatePortfolioNameText ()
		{
			base.UpdatePortfolioNameText ();
            Portfolio _portfolio = _analysedPortfolio;

			// Sub-portfolio number for the current step, appended after a dash to the name.
			int __subportfolioStep = _portfolio.GetPortfolioData().listSubPortfolioNumber[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)];

            // The label reads " Portfolio " or " Sub Portfolio " depending on
            // showAsStrategyPortfolio. The creation date is formatted as an abbreviated month and
            // four-digit year, then upper-cased.
            if (_portfolio.GetPortfolioData().showAsStrategyPortfolio)
            {
                this._portfolioNameText.text = BeltatoBackend.GetStrategyName(_strategyType) + " Portfolio " + _portfolio.GetPortfolioData().creationDate.ToString("MMMyyyy").ToUpper() + "-" + __subportfolioStep;                
            }
            else
            {
                this._portfolioNameText.text = BeltatoBackend.GetStrategyName(_strategyType) + " Sub Portfolio " + _portfolio.GetPortfolioData().creationDate.ToString("MMMyyyy").ToUpper() + "-" + __subportfolioStep;
            }
		}

		#region Info card

		public override void OpenInfoCard (InfoCardAttributes p_attributes)
		{
			base.OpenInfoCard (p_attributes);

			// The analysed portfolio must be set before the open animation, which reads its
			// position and data.
			this._analysedPortfolio = (Portfolio)_competePortfolioAttributes.businessObject;

            this._informationPanel.DoTextAnimation (0f);
            // Name, cash and unallocated texts stay hidden until ShowPortfolioInformationAnimation
            // turns them on and types them in.
            this._portfolioNameText.gameObject.SetActive (false);
			this._portfolioCashText.gameObject.SetActive (false);
			this._unnalocatedCashValueText.gameObject.SetActive (false);

			// The exit trigger starts fully transparent and fades in with the card's alpha
			// callback.
			onRequestSetInfoCardExitTriggerAlpha?.Invoke ( 0f );

			this.StartOpenInfoCardAnimation (_analysedPortfolio, _competePortfolioAttributes.canEditContents);

			// Starts the preview contents request and shows the given loading message meanwhile.
			this.GetPortfolioPreviewData ("Loading Securities..");
		}

		void StartOpenInfoCardAnimation (Portfolio p_portfolio, bool p_canEditContents)
		{
			// The close button stays off until the show animation completes, so the card cannot be
			// closed mid-animation.
			DisableCloseButton ();

			Vector3 __businessObjectPosition = p_portfolio.transform.position;

			this.transform.position = __businessObjectPosition;
			EnableInfoCard (true);
            // Kept so the close animation can return the card to where the portfolio is.
            _analysedPortfolioOriginalPosition = __businessObjectPosition;

            // The master's unallocated cash at the current step is passed as a float in p_args,
            // matching the cast in UpdateInformationForAnalysedPortfolio.
            float __masterUnallocatedCash = _competePortfolioAttributes.masterPortfolioData.listUnallocatedCash[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)];
            // Set before the update so the first slider handler call takes its first-open branch.
            _firstTimeOpeningInfoCard = true;
            this.UpdateInformationForAnalysedPortfolio (p_canEditContents, _competePortfolioAttributes.benchmarkCompositeIndexData, __masterUnallocatedCash);
            ShowPortfolioInformationAnimation();

			this.StartShowInfoCardAnimation (__businessObjectPosition, () => {
				EnableCloseButton ();
				this.onFinishedOpenInfoCard?.Invoke (_infoCardType);
			},
				(float p_value) => {
					// The exit trigger's alpha is the card alpha scaled by ANIMATION_DURATION.
					onRequestSetInfoCardExitTriggerAlpha?.Invoke ( p_value * ANIMATION_DURATION );
					this.SetAlpha (p_value);
				} );
		}

		public override void CloseInfoCard (bool p_isCancel = false)
		{
			// Connection events are cleared before the base close starts the hide animation.
			this.CleanConnectionEvents();
			base.CloseInfoCard (p_isCancel);
		}

		protected override void StartHideInfoCardAnimation (bool p_isCancel)
		{
			// Runs before the close animation, while _analysedPortfolio is still set; the
			// completion callback below nulls it.
			this.HidePortfolioInformationAnimation ();

			this.StartCloseInfoCardAnimation (_analysedPortfolioOriginalPosition, () => {
				// Reset here too, in case the card closes before any slider update cleared it.
				this._firstTimeOpeningInfoCard = false;
				EnableInfoCard (false);
				EnableCloseButton ();
				this._analysedPortfolio = null;
				this.onFinishedCloseInfoCard?.Invoke (_infoCardType, this.CreateInfoCardLeaveAttributes( p_isCancel ));
			},
				(float p_value) => {
					onRequestSetInfoCardExitTriggerAlpha?.Invoke ( p_value * ANIMATION_DURATION );
					this.SetAlpha (p_value);
				} );
		}

		public override void ShowPortfolioInformationAnimation ()
		{
			this._portfolioNameText.gameObject.SetActive (true);
			this._portfolioCashText.gameObject.SetActive (true);
			this._unnalocatedCashValueText.gameObject.SetActive (true);

			// Full strings are captured before the tween, because each step overwrites the texts
			// with a prefix of them.
			string __portfolioNameString = this._portfolioNameText.text;
			string __portfolioValueString = this._portfolioCashText.text;

			this._showHideInfoTweenService.StartNewTween (0f, 1f, ANIMATION_DURATION, EaseType.LINEAR, (float p_value) => {

				// Typing effect: shows the first floor(p × length) characters. A 20-character name
				// at p = 0.5 shows 10, and p = 1 shows the full string.
				int __textDisplayCount = Mathf.FloorToInt (p_value * __portfolioNameString.Length);
				this._portfolioNameText.text = (__textDisplayCount < __portfolioNameString.Length) ? __portfolioNameString.Remove (__textDisplayCount) : __portfolioNameString;
				this._portfolioNameText.color = new Color (this._portfolioNameText.color.r, this._portfolioNameText.color.g, this._portfolioNameText.color.b, p_value);

				__textDisplayCount = Mathf.FloorToInt (p_value * __portfolioValueString.Length);
				this._portfolioCashText.text = (__textDisplayCount < __portfolioValueString.Length) ? __portfolioValueString.Remove (__textDisplayCount) : __portfolioValueString;
				this._portfolioCashText.color = new Color (this._portfolioCashText.color.r, this._portfolioCashText.color.g, this._portfolioCashText.color.b, p_value);

				_informationPanel.DoTextAnimation(p_value);

			}, () => {
				this.ActivateButtons ();
				// Sliders become interactive only for an open, editable portfolio. Otherwise
				// DeactivateSliders also resets the slider and its labels to 0.
				if (!_analysedPortfolio.GetPortfolioData().isClosed && _canEditContents)
				{
					this.ActivateSliders();
				}
				else
				{
					this.DeactivateSliders();
				}
			});
		}

		protected override void HidePortfolioInformationAnimation ()
		{
            // Cancels any preview-contents tween still running, so it does not fight the fade-out.
            this._showPreviewContentsTweenService.CancelTween ();

			if (this.IsTimeOutEnabled ())
			{
				this.DisableTimeOut (ANIMATION_DURATION);
			}

			this.DeactivateButtons ();
			this.DeactivateSliders ();
			this.HideHandheld (ANIMATION_DURATION);

			// Fades from the name text's current alpha, so a card closed mid-reveal does not jump
			// to full opacity first.
			this._showHideInfoTweenService.StartNewTween (this._portfolioNameText.color.a, 0f, ANIMATION_DURATION, EaseType.CUBIC_IN, (float p_value) => {

				// The preview card is faded only if its contents have loaded, and cleared only in
				// that case at the end.
				if (_portfolioPreviewCard.HasLoadedContents ())
				{
					_portfolioPreviewCard.SetAlpha (p_value);
				}

				this._portfolioNameText.color = new Color (this._portfolioNameText.color.r, this._portfolioNameText.color.g, this._portfolioNameText.color.b, p_value);
				this._portfolioCashText.color = new Color (this._portfolioCashText.color.r, this._portfolioCashText.color.g, this._portfolioCashText.color.b, p_value);
                this._informationPanel.SetTextAlpha(p_value);

                this._numberSecuritiesText.color = new Color(this._numberSecuritiesText.color.r, this._numberSecuritiesText.color.g, this._numberSecuritiesText.color.b, p_value);
				this._unnalocatedCashValueText.color = new Color (this._unnalocatedCashValueText.color.r, this._unnalocatedCashValueText.color.g, this._unnalocatedCashValueText.color.b, p_value);

			}, () => {

				if (_portfolioPreviewCard.HasLoadedContents ())
				{
					this.ClearPortfolioPreviewCard ();
				}

			});
            Portfolio __portfolio = _analysedPortfolio;
            // Runs right away, not when the fade ends, and uses the floored current step like the
            // other per-step reads.
            __portfolio.ChangePercentageTextByStep(Mathf.FloorToInt(_competePortfolioAttributes.currentStep));
		}

		#endregion

		public override void SetAlpha (float p_alpha)
		{
			base.SetAlpha (p_alpha);

			_percentageNominalInfoText.color = new Color (this._percentageNominalInfoText.color.r, this._percentageNominalInfoText.color.g, this._percentageNominalInfoText.color.b, p_alpha);
			_percentageNominalValueText.color = new Color (this._percentageNominalValueText.color.r, this._percentageNominalValueText.color.g, this._percentageNominalValueText.color.b, p_alpha);
			_riskToleranceInfoText.color = new Color (this._riskToleranceInfoText.color.r, this._riskToleranceInfoText.color.g, this._riskToleranceInfoText.color.b, p_alpha);
			_riskToleranceValueText.color = new Color (this._riskToleranceValueText.color.r, this._riskToleranceValueText.color.g, this._riskToleranceValueText.color.b, p_alpha);

			_contentsInfoText.color = new Color (this._contentsInfoText.color.r, this._contentsInfoText.color.g, this._contentsInfoText.color.b, p_alpha);

			this._buttonApplyChanges.SetAlpha (p_alpha);
			this._buttonCancel.SetAlpha (p_alpha);

			// The help icon's alpha is applied through its material colour instead of the renderer
			// colour.
			Color __iconColor = _helpIconRenderer.material.color;
			__iconColor.a = p_alpha;
			_helpIconRenderer.material.SetColor ("_Color", __iconColor);

			_percentageNominalSlider.SetAlpha (p_alpha);
		}

		#region Sliders

		void ActivateSliders()
		{
			this._percentageNominalSlider.SetCurrentState (CustomSlider.CustomSliderState.ACTIVATED);
			// Unsubscribing first keeps one handler, however often the sliders are activated.
			this._percentageNominalSlider.onChangedValue -= HandlePercentageChangedValue;
			this._percentageNominalSlider.onChangedValue += HandlePercentageChangedValue;
		}

		void DeactivateSliders()
		{
			this._percentageNominalSlider.SetCurrentState (CustomSlider.CustomSliderState.DEACTIVATED);
			// The handler is detached before InitializeSliders resets the value, so the reset does
			// not run the cash maths.
			this._percentageNominalSlider.onChangedValue -= HandlePercentageChangedValue;

			this.InitializeSliders ();
		}

		#endregion

		#region Buttons

		void ActivateButtons()
		{
			this.ActivateShowContentButton ();
		}

		void DeactivateButtons()
		{
			this.DeactivateShowContentButton ();
		}

		#endregion

		#region Apply/Cancel Buttons

		void ActivateApplyChangesButtons()
		{
			// Both buttons use remove-then-add, so calling this again while active does not double
			// their handlers.
			this._buttonCancel.onButtonPress -= HandleOnButtonPressedCancel;
			this._buttonCancel.onButtonPress += HandleOnButtonPressedCancel;
			this._buttonCancel.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.ACTIVATED);
			this._buttonApplyChanges.onButtonPress -= HandleApplychangesButton;
			this._buttonApplyChanges.onButtonPress += HandleApplychangesButton;
			this._buttonApplyChanges.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.ACTIVATED);
		}

		void DeactivateApplyChangesButtons()
		{
			this._buttonCancel.onButtonPress -= HandleOnButtonPressedCancel;
			this._buttonCancel.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
			this._buttonApplyChanges.onButtonPress -= HandleApplychangesButton;
			this._buttonApplyChanges.SetCurrentState (CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
		}

		void HandleApplychangesButton (FingerUpEvent p_fingerUpEvent)
		{
			this.DisableCloseButton ();
			// Both buttons are disabled at once, so Apply cannot fire twice.
			this.DeactivateApplyChangesButtons ();
			// At 0% or below the portfolio is closed instead of resized.
			if ( _percentageNominalSlider.GetCurrentPercentInt() <= 0 )
			{
				Debug.Log( "PercentageNominalSlider = 0f | Portfolio ID: " + _analysedPortfolio.GetUniqueID () );
				this.onClosePortfolioRequest?.Invoke ( this._analysedPortfolio.GetUniqueID () );
			}
			else
			{
                Portfolio __portfolio = _analysedPortfolio;
                float _initialCash = __portfolio.GetPortfolioData().listInitialCash[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)];
                // Selected cash is the nominal total times the whole-number slider percentage,
                // rounded. With a total of 100000 at 35%, it is 35000.
                float __totalSelectedCash = Mathf.RoundToInt ( ( this._masterUnallocatedCash + _initialCash ) * ( this._percentageNominalSlider.GetCurrentPercentInt () / 100f ));
				this.onPressedApplyChanges?.Invoke ( this._analysedPortfolio.GetUniqueID (), __totalSelectedCash);
			}
		}

		void HandlePercentageChangedValue (float p_value)
		{			
			float __deltaCashFromMaster = 0;
            // Cash the portfolio held at open, such as 20000 for 20% of 100000. The change is
            // measured against this.
            float __initialValueFromMasterCash = Mathf.RoundToInt((this._masterUnallocatedCash + _initialCash) * ( this._initialSliderValue / 100f ));
            float __pendingValueFromMaterCash = 0;

            Portfolio __portfolio = _analysedPortfolio;
            // A value below the holdings minimum sends the slider back to its minimum value.
            if (p_value < _minimumNominalPercentate)
            {
                _percentageNominalSlider.SetSliderToMinValue();
            }

            // The first call after opening uses the slider's float percentage, so it matches
            // _initialSliderValue exactly and the change is 0.
            if (_firstTimeOpeningInfoCard)
            {
                __pendingValueFromMaterCash = Mathf.RoundToInt((_masterUnallocatedCash + _initialCash) * (_percentageNominalSlider.GetCurrentPercentFloat() / 100f));
                _firstTimeOpeningInfoCard = false;
            }
            else if (Mathf.RoundToInt(p_value) == Mathf.RoundToInt(this._initialSliderValue))
            {
                __pendingValueFromMaterCash = Mathf.RoundToInt((_masterUnallocatedCash + _initialCash) * (this._initialSliderValue / 100f));
            }
            else
            {
                // Otherwise the whole-number percentage is used. Moving from 20% to 35% of 100000
                // gives 35000 here.
                __pendingValueFromMaterCash = Mathf.RoundToInt((_masterUnallocatedCash + _initialCash) * (_percentageNominalSlider.GetCurrentPercentInt() / 100f));
            }

			// Positive when cash moves from the master into this portfolio; negative when it moves
			// back.
			__deltaCashFromMaster = __pendingValueFromMaterCash - __initialValueFromMasterCash;
            

            // Shown value is the step's market value plus the cash change, rounded. A change of
            // +15000 adds 15000.
            float __marketValue = Mathf.RoundToInt(__portfolio.GetPortfolioData().listMarketValue[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)] + __deltaCashFromMaster);

            // The labels are rewritten only above the minimum; at exactly the minimum they keep
            // their previous text.
            if (p_value > _minimumNominalPercentate)
            {
                this._percentageNominalInfoText.text = "Percentage of Nominal Portfolio";
                this._percentageNominalValueText.text = _percentageNominalSlider.GetCurrentPercentInt().ToString() + "%";
            }

            // At 0% the card reads "Close Portfolio" and shows zero cash, which is what Apply will
            // request.
            if (_percentageNominalSlider.GetCurrentPercentInt() <= 0)
            {
                this._percentageNominalInfoText.text = "Close Portfolio";
                this._percentageNominalValueText.text = "0%";
                this._portfolioCashText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + "0";
            }
            else
            {
                this._portfolioCashText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + __marketValue.ToString("###,###,###,##0");
            }

            // Remaining master cash is the unallocated amount minus the change. With 80000 and
            // +15000 this shows 65000, and it shows 0 when that difference is exactly zero.
            if ( (this._masterUnallocatedCash - __deltaCashFromMaster) != 0 )
			{
                int __masterCashTextValue = Mathf.RoundToInt(this._masterUnallocatedCash - __deltaCashFromMaster);
                // Below the minimum, the shown master cash also includes the market value computed
                // above.
                if(p_value < _minimumNominalPercentate)
				{
                    this._unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + ((__masterCashTextValue) + __marketValue).ToString("###,###,###,##0");
                }
                else
                {
                    this._unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + (__masterCashTextValue).ToString("###,###,###,##0");
                }
            }
			else
			{
				this._unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol () + 0;
			}
            
            // Runs after every change to the unallocated text.
            AdjustUnnalocatedCashHeaderTextPosition ();

			// Apply/Cancel turn on only when the whole-number percentage differs from the rounded
			// initial value, the portfolio is not closed and editing is allowed.
			if (_percentageNominalSlider.GetCurrentPercentInt () != Mathf.RoundToInt (this._initialSliderValue))
			{
				if (_buttonApplyChanges.GetCurrentState () == CompeteInfoCardButton.CompeteButtonState.DEACTIVATED
					&& !this._analysedPortfolio.GetPortfolioData().isClosed
					&& this._canEditContents)
				{
					ActivateApplyChangesButtons ();
				}
				this._contentsInfoText.text = "You've made custom changes in this strategy portfolio. \n Tap Show Contents to make further changes or to close \n your positions.";
			}
			else
			{
				// Moving back to the initial value turns the buttons off. It restores the contents
				// summary if the preview has loaded, and clears it otherwise.
				if (_buttonApplyChanges.GetCurrentState () == CompeteInfoCardButton.CompeteButtonState.ACTIVATED)
				{
					DeactivateApplyChangesButtons ();
				}
				if (_portfolioPreviewCard.HasLoadedContents ())
				{
					this._contentsInfoText.text = this._numberSecuritiesText.text;
				}
				else
				{
					this._contentsInfoText.text = "";
				}
			}
		}

		void HandleTapRestrictionTrigger (FingerDownEvent p_fingerDownEvent)
		{
			// Forwards taps on a non-editable card's restriction area to onTapRestrictionTrigger
			// listeners.
			this.onTapRestrictionTrigger?.Invoke ();
		}

		#endregion

		#region Restriction Triggers

		public void ActivateRestrictionTriggers()
		{
			// The trigger object is shown and listens for finger-down, with remove-then-add
			// keeping a single subscription.
			this._restrictionTriggerFingerGesture.gameObject.SetActive (true);
			this._restrictionTriggerFingerGesture.onFingerDown -= HandleTapRestrictionTrigger;
			this._restrictionTriggerFingerGesture.onFingerDown += HandleTapRestrictionTrigger;
		}

		public void DeactivateRestrictionTriggers()
		{
			// Hiding the object and unsubscribing together stops taps from reaching the handler.
			this._restrictionTriggerFingerGesture.gameObject.SetActive (false);
			this._restrictionTriggerFingerGesture.onFingerDown -= HandleTapRestrictionTrigger;
		}

		#endregion

		#region Clean

		public override void Clean ()
		{
			// Sliders and buttons are switched off before the base clean-up runs.
			this.DeactivateSliders ();
			this.DeactivateButtons ();
			base.Clean ();
		}

		protected override void CleanEvents ()
		{
			base.CleanEvents ();
			// The subclass events are cleared along with the base ones, so listeners from an
			// earlier use are not called again.
			this.onPressedApplyChanges = null;
			this.onClosePortfolioRequest = null;
		}

		protected override void CleanConnectionEvents ()
		{
			base.CleanConnectionEvents ();
		}

		protected override void CleanCacheRequests ()
		{
			base.CleanCacheRequests ();
		}

		#endregion
 }
}
