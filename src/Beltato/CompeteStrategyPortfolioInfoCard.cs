/*
 * Drives the info card for a strategy portfolio in the compete view. It shows the strategy's
 * title, the master portfolio's unallocated cash, a slider giving the portfolio's share of nominal
 * cash, pooled sub-portfolio previews and a create button gated on permissions. AInitialize has to
 * run first to set up the button, slider and restriction triggers. OpenInfoCard then reads the
 * typed attributes, fills the texts and slider, and starts the show animation from the portfolio's
 * position. When that animation ends, ActivateButtons wires the create button. Closing fades
 * everything, clears the preview, and only after the close tween clears _analysedPortfolio and
 * reports the leave attributes.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using System;

namespace Beltato
{
    public class CompeteStrategyPortfolioInfoCard : CompetePortfolioInfoCard
    {
        [Header("Percentage Nominal Slider")]
        [SerializeField] private CustomSlider   _percentageNominalSlider;
        [SerializeField] private TextMeshPro    _percentageNominalInfoText;
        [SerializeField] private TextMeshPro    _percentageNominalValueText;

        [Header("Create Portfolio Button")]
        [SerializeField] private CompeteInfoCardButton _buttonCreatePortfolio;

        [Header("Restriction Trigger")]
        [SerializeField] private FingerGestureListener _sliderRestrictionTriggerFingerGesture;
        [SerializeField] private FingerGestureListener _addSubportfolioRestrictionTriggerFingerGesture;

        /// <summary>
        /// The master portfolio's unallocated cash at the current step, arriving through p_args[0].
        /// ActivateButtons compares it strictly against _MinUnallocatedCash.
        /// </summary>
        private float               _masterUnallocatedCash;
        /// <summary>
        /// Stays MOMENTUM until UpdateInformationForAnalysedPortfolio reads the portfolio's
        /// strategy. It selects the title texts and is the value sent with
        /// onPressedCreatePortfolioButton.
        /// </summary>
        private StrategyType        _strategyType = StrategyType.MOMENTUM;
        /// <summary>
        /// Copied from canEditContents on open; when false, ActivateButtons keeps the create button
        /// deactivated.
        /// </summary>
        private bool                _canCreatePortfolios = true;

        /// <summary>
        /// The `as` cast yields null when the stored attributes are of another type, and every
        /// member access through this property would then throw.
        /// </summary>
        private CompetePortfolioInfoCardAttributes _competePortfolioAttributes { get => _baseCompetePortfolioAttributes as CompetePortfolioInfoCardAttributes; }

        #region Unity Methods

        #endregion UnityMethods

        #region External API
        /// <summary>
        /// Order matters: the triggers are set up and then hidden, so they catch no taps until
        /// ActivateRestrictionTriggers is called.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();

            InitializeButtons();
            InitializeSliders();
            InitializeRestrictionTrigger();

            DeactivateRestrictionTriggers();
        }

        void InitializeButtons()
        {
            _showContentsButton.AInitialize();
            _buttonCreatePortfolio.AInitialize();

            // The handler is only detached here, so the button stays inert even if AInitialize
            // runs again; ActivateButtons is the one place that attaches it.
            _buttonCreatePortfolio.onButtonPress -= HandleAddNewStrategy;
            // Starts invisible; SetAlpha fades it in together with the rest of the card.
            _buttonCreatePortfolio.SetAlpha(0f);
        }

        void InitializeSliders()
        {
            // Placeholder until SetInitialSliderParameters writes the real percentage on open.
            _percentageNominalValueText.text = "0%";
            _percentageNominalSlider.AInitialize(0f, 0f, 100f);
            _percentageNominalSlider.SetCurrentState(CustomSlider.CustomSliderState.DEACTIVATED);
        }

        void InitializeRestrictionTrigger()
        {
            _sliderRestrictionTriggerFingerGesture.AInitialize();
            _addSubportfolioRestrictionTriggerFingerGesture.AInitialize();
        }

        /// <summary>
        /// Spawns one pooled sub-portfolio preview for each page entry that is STRATEGY_SUB and has
        /// data for the current date. Entries with no per-date dictionary, without that date, or of
        /// another type are skipped. The loop index i goes to AInitialize, so it is the position in
        /// the page list, not a count of spawned objects. For example, entries [STRATEGY_SUB,
        /// other, STRATEGY_SUB] spawn two previews initialized with 0 and 2.
        /// </summary>
        protected override void InstantiatePortfolioPreviewSimpleObjects(CompetePaginationObject p_requestData)
        {
            for (int i = 0; i < p_requestData.listPortfolioPageData.Count; i++)
            {
                PortfolioPaginationObject paginationData = p_requestData.listPortfolioPageData[i];
                // The null check must come first, since ContainsKey on a null dictionary would
                // throw.
                if (paginationData.dictDataPerDate != null)
                {
                    if (paginationData.dictDataPerDate.ContainsKey(_competePortfolioAttributes.currentDate))
                    {
                        if (paginationData.portfolioType == PortfolioType.STRATEGY_SUB)
                        {
                            SimplePortfolio simplePortfolio = Static.PoolManager.Instance.Spawn(Static.PoolManager.PoolType.SIMPLE_SUBPORTFOLIO).GetComponent<SimplePortfolio>();

                            simplePortfolio.SetAxisValue(Card.AxisValueType.RETURN, paginationData.dictDataPerDate[_competePortfolioAttributes.currentDate].cumulativeReturn);
                            simplePortfolio.SetAxisValue(Card.AxisValueType.RISK, paginationData.dictDataPerDate[_competePortfolioAttributes.currentDate].cumulativeRisk);
                            simplePortfolio.SetBusinessObjectType(SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO);
                            simplePortfolio.AInitialize(
                                PortfolioType.STRATEGY_SUB,
                                paginationData.dictDataPerDate[_competePortfolioAttributes.currentDate].subPortfolioNumber,
                                i,
                                paginationData.isClosed
                                );

                            // The list is created on first use;
                            // UpdatePortfolioPreviewContentsTextsDetails treats a missing key as
                            // having no sub-portfolios.
                            if (!_dictPortfolioPreviewCardBusinessObjects.ContainsKey(SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO))
                            {
                                _dictPortfolioPreviewCardBusinessObjects.Add(SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO, new List<SimpleBusinessObject>());
                            }

                            AUtilities.SetLayerRecursively(simplePortfolio.gameObject, "3dOverlay");
                            _dictPortfolioPreviewCardBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO].Add(simplePortfolio);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the count text from scratch on each call. With three previews it reads '3
        /// Subportfolios' and with one '1 Subportfolio'. When no sub-portfolio key exists it reads
        /// '0 No Subportfolios'.
        /// </summary>
        protected override void UpdatePortfolioPreviewContentsTextsDetails()
        {
            _numberSecuritiesText.text = "";
            // Stays 0 when no list exists, and that 0 is what the final else branch prints.
            int numberSubPortfolios = 0;
            // update number of subportfolios
            if (_dictPortfolioPreviewCardBusinessObjects.ContainsKey(SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO))
            {
                if (_numberSecuritiesText.text != "")
                {
                    _numberSecuritiesText.text += ", ";
                }
                numberSubPortfolios = _dictPortfolioPreviewCardBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO].Count;
                if (numberSubPortfolios == 1)
                {
                    _numberSecuritiesText.text += numberSubPortfolios.ToString() + " Subportfolio";
                }
                else if (numberSubPortfolios > 1)
                {
                    _numberSecuritiesText.text += numberSubPortfolios.ToString() + " Subportfolios";
                }
                else if (!_dictPortfolioPreviewCardBusinessObjects.ContainsKey(SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO))
                {
                    _numberSecuritiesText.text += numberSubPortfolios.ToString() + " No Subportfolios";
                }
            }
            else
            {
                _numberSecuritiesText.text += numberSubPortfolios.ToString() + " No Subportfolios";
            }
        }

        /// <summary>
        /// Only the first two arguments go to the base; p_args[0] must be a boxed float holding the
        /// master's unallocated cash, which OpenInfoCard supplies.
        /// </summary>
        protected override void UpdateInformationForAnalysedPortfolio(bool p_canCreatePortfolios, CompositeIndexSerializedData p_benchmarkCompositeIndexData, params object[] p_args)
        {
            base.UpdateInformationForAnalysedPortfolio(p_canCreatePortfolios, p_benchmarkCompositeIndexData);

            // Must be set before UpdatePortfolioNameText, whose switch picks the titles from this
            // field.
            _strategyType = _analysedPortfolio.GetPortfolioData().GetPortfolioStrategy();
            _canCreatePortfolios = p_canCreatePortfolios;

            UpdatePortfolioNameText();

            // An unboxing cast, so it throws unless the argument is exactly a float; a boxed int
            // or double fails here.
            _masterUnallocatedCash = (float)p_args[0];
            // Zero needs its own branch because the '#' custom format prints nothing for 0, which
            // would leave only the currency symbol.
            if (_masterUnallocatedCash == 0f)
            {
                _unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + "0";
            }
            else
            {
                // The format rounds and groups with no decimals. For example, 1234567.4 becomes
                // '1,234,567' after the symbol.
                _unnalocatedCashValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + _masterUnallocatedCash.ToString("###,###,###,###");
            }

            AdjustUnnalocatedCashHeaderTextPosition();

            SetInitialSliderParameters(_masterUnallocatedCash);
        }

        /// <summary>
        /// Gives the portfolio's share of a pool made of its own initial cash at the current step
        /// plus the master's unallocated cash. For example, an initial cash of 2000 with 8000
        /// unallocated gives 2000 / 10000 * 100 = 20. If both are 0, the float division 0/0 yields
        /// NaN.
        /// </summary>
        void SetInitialSliderParameters(float p_masterUnallocatedCash)
        {
            // The step is floored, so a step of 2.7 reads listInitialCash[2]; an index past the
            // end of the list throws.
            float __portfolioNominalCash = _analysedPortfolio.GetPortfolioData().listInitialCash[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)];
            float __calculatePercentage = (__portfolioNominalCash / (p_masterUnallocatedCash + __portfolioNominalCash)) * 100f;
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "InitialCash: " + __portfolioNominalCash);
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "MasterUnnalocatedCash: " + p_masterUnallocatedCash);
            AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "CalculatePercentage: " + __calculatePercentage);
            _percentageNominalSlider.SetSliderValue(__calculatePercentage);

            //update percentage texts
            _percentageNominalInfoText.text = "Percentage of Nominal Portfolio";
            // The label is taken from the slider's integer percent rather than from the computed
            // float, so the text matches what the slider holds.
            _percentageNominalValueText.text = _percentageNominalSlider.GetCurrentPercentInt().ToString() + "%";
        }

        /// <summary>
        /// After the base call, this writes a title per strategy type and sets a matching create
        /// button label. Any other type keeps the base title and leaves the button label unchanged.
        /// </summary>
        protected override void UpdatePortfolioNameText()
        {
            base.UpdatePortfolioNameText();

            switch (_strategyType)
            {
                case StrategyType.ACCRUAL:
                    {
                        _portfolioNameText.text = "Accrual Portfolio";
                        _buttonCreatePortfolio.textRenderer.text = "Add Accrual Portfolio";
                        break;
                    }
                case StrategyType.AD_HOC:
                    {
                        _portfolioNameText.text = "Freeform Portfolio";
                        _buttonCreatePortfolio.textRenderer.text = "Add Freeform Portfolio";
                        break;
                    }
                case StrategyType.F_SCORE:
                    {
                        _portfolioNameText.text = "F Score Portfolio";
                        _buttonCreatePortfolio.textRenderer.text = "Add F Score Portfolio";
                        break;
                    }
                case StrategyType.MOMENTUM:
                    {
                        _portfolioNameText.text = "Momentum Portfolio";
                        _buttonCreatePortfolio.textRenderer.text = "Add Momentum Portfolio";
                        break;
                    }
                case StrategyType.PAIRS_TRADING:
                    {
                        _portfolioNameText.text = "Pairs Trading Portfolio";
                        _buttonCreatePortfolio.textRenderer.text = "Add Pairs Trading Portfolio";
                        break;
                    }
                case StrategyType.VALUE_INVESTING:
                    {
                        _portfolioNameText.text = "Value Investing Portfolio";
                        _buttonCreatePortfolio.textRenderer.text = "Add Value Investing Portfolio";
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Reads the typed attributes only after the base call. It then hides the texts, computes
        /// the master's cash, fills the information, starts the open animation and requests the
        /// preview data, in that order.
        /// </summary>
        public override void OpenInfoCard(InfoCardAttributes p_attributes)
        {
            base.OpenInfoCard(p_attributes);

            // A direct cast, so a business object that is not a Portfolio throws
            // InvalidCastException.
            _analysedPortfolio = (Portfolio)_competePortfolioAttributes.businessObject;

            // The panel starts at progress 0 and the texts start hidden;
            // ShowPortfolioInformationAnimation turns them back on and runs them up to 1.
            _informationPanel.DoTextAnimation(0f);
            _portfolioNameText.gameObject.SetActive(false);
            _portfolioCashText.gameObject.SetActive(false);
            _unnalocatedCashValueText.gameObject.SetActive(false);

            onRequestSetInfoCardExitTriggerAlpha?.Invoke(0f);

            // Uses the same floored step as SetInitialSliderParameters, so the unallocated cash
            // and the initial cash come from the same step.
            float masterUnallocatedCash = _competePortfolioAttributes.masterPortfolioData.listUnallocatedCash[Mathf.FloorToInt(_competePortfolioAttributes.currentStep)];
            // The float is boxed into p_args and read back as p_args[0].
            UpdateInformationForAnalysedPortfolio(_competePortfolioAttributes.canEditContents, _competePortfolioAttributes.benchmarkCompositeIndexData, masterUnallocatedCash);
            StartOpenInfoCardAnimation(_analysedPortfolio, _competePortfolioAttributes.canEditContents);
            GetPortfolioPreviewData("Loading Securities..");
        }

        /// <summary>
        /// Places the card on the portfolio's position before enabling it, and saves that position
        /// for the close animation. The close button stays disabled until the show tween completes,
        /// and onFinishedOpenInfoCard fires at that same point.
        /// </summary>
        void StartOpenInfoCardAnimation(Portfolio p_portfolio, bool p_canEditContents)
        {
            DisableCloseButton();

            Vector3 __portfolioStartingPosition = p_portfolio.transform.position;
            transform.position = __portfolioStartingPosition;
            EnableInfoCard(true);

            _analysedPortfolioOriginalPosition = __portfolioStartingPosition;

            ShowPortfolioInformationAnimation();

            StartShowInfoCardAnimation(__portfolioStartingPosition, () =>
            {
                EnableCloseButton();
                onFinishedOpenInfoCard?.Invoke(_infoCardType);
            }, (float p_value) =>
            {
                onRequestSetInfoCardExitTriggerAlpha?.Invoke(p_value * ANIMATION_DURATION);
                SetAlpha(p_value);
            });
        }

        /// <summary>
        /// A typewriter effect: over ANIMATION_DURATION the name and cash texts grow from empty to
        /// full while they fade in. For a 10-character name at progress 0.35, floor(3.5) = 3, so
        /// three characters show. At progress 1 the index equals the length and the whole string is
        /// restored. When the tween completes, ActivateButtons runs.
        /// </summary>
        public override void ShowPortfolioInformationAnimation()
        {
            _portfolioNameText.gameObject.SetActive(true);
            _portfolioCashText.gameObject.SetActive(true);
            _unnalocatedCashValueText.gameObject.SetActive(true);

            // The full strings are captured before the tween starts, because the callback
            // overwrites the live text on every step.
            string __portfolioNameString = _portfolioNameText.text;
            string __portfolioValueString = _portfolioCashText.text;
            ShowHandheld(ANIMATION_DURATION);
            _showHideInfoTweenService.StartNewTween(0f, 1f, ANIMATION_DURATION, EaseType.LINEAR, (float p_value) =>
            {
                int __calculatedIndex = Mathf.FloorToInt(p_value * __portfolioNameString.Length);
                // Remove(index) keeps the first index characters; once the index reaches the
                // length, the whole string is used.
                _portfolioNameText.text = (__calculatedIndex < __portfolioNameString.Length) ? __portfolioNameString.Remove(__calculatedIndex) : __portfolioNameString;
                _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);

                __calculatedIndex = Mathf.FloorToInt(p_value * __portfolioValueString.Length);
                _portfolioCashText.text = (__calculatedIndex < __portfolioValueString.Length) ? __portfolioValueString.Remove(__calculatedIndex) : __portfolioValueString;
                _portfolioCashText.color = new Color(_portfolioCashText.color.r, _portfolioCashText.color.g, _portfolioCashText.color.b, p_value);

                _informationPanel.DoTextAnimation(p_value);

                _buttonCreatePortfolio.textRenderer.color = new Color(_buttonCreatePortfolio.textRenderer.color.r, _buttonCreatePortfolio.textRenderer.color.g, _buttonCreatePortfolio.textRenderer.color.b, p_value);
            }
            , ActivateButtons
            );
        }

        public override void CloseInfoCard(bool p_isCancel = false)
        {
            base.CloseInfoCard(p_isCancel);
        }

        /// <summary>
        /// Fades the information and the card and passes the saved portfolio position to the close
        /// animation. Only in the completion callback does it disable the card, clear
        /// _analysedPortfolio and raise onFinishedCloseInfoCard with leave attributes built from
        /// p_isCancel.
        /// </summary>
        protected override void StartHideInfoCardAnimation(bool p_isCancel)
        {
            HidePortfolioInformationAnimation();

            DisableCloseButton();

            StartCloseInfoCardAnimation(_analysedPortfolioOriginalPosition, () =>
            {
                EnableInfoCard(false);

                EnableCloseButton();

                // Cleared only when the close tween ends; the next OpenInfoCard assigns it again.
                _analysedPortfolio = null;
                onFinishedCloseInfoCard?.Invoke(_infoCardType, CreateInfoCardLeaveAttributes(p_isCancel));
            }
            , (float p_value) =>
            {
                onRequestSetInfoCardExitTriggerAlpha?.Invoke(p_value * ANIMATION_DURATION);
                SetAlpha(p_value);
            });
        }

        /// <summary>
        /// Cancels any running preview-contents tween and turns the buttons off at once. It then
        /// fades every text, starting from the name text's current alpha, so a close during the
        /// show animation fades from where that animation reached. The preview card is faded and
        /// cleared only if it has loaded contents.
        /// </summary>
        protected override void HidePortfolioInformationAnimation()
        {
            _showPreviewContentsTweenService.CancelTween();

            if (IsTimeOutEnabled())
            {
                DisableTimeOut(ANIMATION_DURATION);
            }

            DeactivateButtons();
            HideHandheld(ANIMATION_DURATION);
            // Starting from the current alpha rather than 1 avoids a jump to full opacity when the
            // show tween is cut short.
            _showHideInfoTweenService.StartNewTween(_portfolioNameText.color.a, 0f, ANIMATION_DURATION, EaseType.CUBIC_IN, (float p_value) =>
            {
                if (_portfolioPreviewCard.HasLoadedContents() == true)
                {
                    _portfolioPreviewCard.SetAlpha(p_value);
                }

                _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);
                _portfolioCashText.color = new Color(_portfolioCashText.color.r, _portfolioCashText.color.g, _portfolioCashText.color.b, p_value);

                _informationPanel.SetTextAlpha(p_value);
                _numberSecuritiesText.color = new Color(_numberSecuritiesText.color.r, _numberSecuritiesText.color.g, _numberSecuritiesText.color.b, p_value);

                _buttonCreatePortfolio.textRenderer.color = new Color(_buttonCreatePortfolio.textRenderer.color.r, _buttonCreatePortfolio.textRenderer.color.g, _buttonCreatePortfolio.textRenderer.color.b, p_value);
                _unnalocatedCashValueText.color = new Color(_unnalocatedCashValueText.color.r, _unnalocatedCashValueText.color.g, _unnalocatedCashValueText.color.b, p_value);
            }
            , () =>
            {
                // The preview is cleared only after the fade completes, so its contents stay
                // visible while they fade.
                if (_portfolioPreviewCard.HasLoadedContents() == true)
                {
                    ClearPortfolioPreviewCard();
                }
            }
            );


            // Runs right away, not after the fade, and reads _analysedPortfolio; it is still set
            // because StartHideInfoCardAnimation clears it only in its completion callback.
            _analysedPortfolio.ChangePercentageTextByStep(Mathf.FloorToInt(_competePortfolioAttributes.currentStep));
        }

        /// <summary>
        /// Adds the slider, its two texts and the create button to the base fade, so they follow
        /// the card's open and close tweens.
        /// </summary>
        public override void SetAlpha(float p_alpha)
        {
            base.SetAlpha(p_alpha);

            _percentageNominalInfoText.color = new Color(_percentageNominalInfoText.color.r, _percentageNominalInfoText.color.g, _percentageNominalInfoText.color.b, p_alpha);
            _percentageNominalValueText.color = new Color(_percentageNominalValueText.color.r, _percentageNominalValueText.color.g, _percentageNominalValueText.color.b, p_alpha);
            _percentageNominalSlider.SetAlpha(p_alpha);
            
            _buttonCreatePortfolio.SetAlpha(p_alpha);
        }
        #endregion External API

        #region Client Action Handling
        /// <summary>
        /// Subscribed only while ActivateButtons finds creation allowed; it forwards the current
        /// strategy type to listeners.
        /// </summary>
        void HandleAddNewStrategy(FingerUpEvent p_fingerUpEvent)
        {
            onPressedCreatePortfolioButton?.Invoke(_strategyType);
        }
        #endregion Client Action Handling

        #region Activate Deactivate
        /// <summary>
        /// Runs when the show tween completes, and removes the handler first so that repeated calls
        /// never stack subscriptions. The button goes live only if creation is allowed, the
        /// portfolio is not closed, the cash is strictly above _MinUnallocatedCash, and the
        /// strategy is ACCRUAL or its premium feature is enabled. For example, cash exactly equal
        /// to the minimum fails the check. In every other case the button is deactivated and its
        /// collider turned off.
        /// </summary>
        void ActivateButtons()
        {
            ActivateShowContentButton();

            _buttonCreatePortfolio.onButtonPress -= HandleAddNewStrategy;
            if (_canCreatePortfolios == true && _analysedPortfolio.GetPortfolioData().isClosed == false && _masterUnallocatedCash > _MinUnallocatedCash)
            {
                if (_strategyType == StrategyType.ACCRUAL || BeltatoBackend.instance.InAppPurchaseManager.IsPremiumFeatureEnabled(_strategyType) == true)
                {
                    _buttonCreatePortfolio.onButtonPress += HandleAddNewStrategy;
                    _buttonCreatePortfolio.SetCurrentState(CompeteInfoCardButton.CompeteButtonState.ACTIVATED);
                    _buttonCreatePortfolio.EnableInputCollider();
                }
                else
                {
                    _buttonCreatePortfolio.SetCurrentState(CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
                    _buttonCreatePortfolio.DisableInputCollider();
                }
            }
            else
            {
                _buttonCreatePortfolio.SetCurrentState(CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
                _buttonCreatePortfolio.DisableInputCollider();
            }
        }

        /// <summary>
        /// Called at the start of the hide animation and from Clean; it leaves the create button
        /// unsubscribed, deactivated and without input.
        /// </summary>
        void DeactivateButtons()
        {
            DeactivateShowContentButton();

            _buttonCreatePortfolio.onButtonPress -= HandleAddNewStrategy;
            _buttonCreatePortfolio.SetCurrentState(CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
            _buttonCreatePortfolio.DisableInputCollider();
        }
        #endregion Activate Deactivate

        #region Restriction Trigger
        void HandleTapRestrictionTrigger(FingerDownEvent p_fingerDownEvent)
        {
            onTapRestrictionTrigger?.Invoke();
        }

        /// <summary>
        /// Removing each handler before adding it keeps repeated calls from attaching a second one.
        /// </summary>
        public void ActivateRestrictionTriggers()
        {
            _sliderRestrictionTriggerFingerGesture.gameObject.SetActive(true);
            _addSubportfolioRestrictionTriggerFingerGesture.gameObject.SetActive(true);

            _sliderRestrictionTriggerFingerGesture.onFingerDown -= HandleTapRestrictionTrigger;
            _sliderRestrictionTriggerFingerGesture.onFingerDown += HandleTapRestrictionTrigger;
            _addSubportfolioRestrictionTriggerFingerGesture.onFingerDown -= HandleTapRestrictionTrigger;
            _addSubportfolioRestrictionTriggerFingerGesture.onFingerDown += HandleTapRestrictionTrigger;
        }

        /// <summary>
        /// Hides both triggers and detaches the handler; AInitialize ends with this call, so the
        /// triggers start inactive.
        /// </summary>
        public void DeactivateRestrictionTriggers()
        {
            _sliderRestrictionTriggerFingerGesture.gameObject.SetActive(false);
            _addSubportfolioRestrictionTriggerFingerGesture.gameObject.SetActive(false);

            _sliderRestrictionTriggerFingerGesture.onFingerDown -= HandleTapRestrictionTrigger;
            _addSubportfolioRestrictionTriggerFingerGesture.onFingerDown -= HandleTapRestrictionTrigger;
        }
        #endregion Restriction Trigger

        #region Clean
        /// <summary>
        /// Unhooks and disables the buttons before the base cleanup runs.
        /// </summary>
        public override void Clean()
        {
            DeactivateButtons();

            base.Clean();
        }

        /// <summary>
        /// After the base clears its own events, this drops every subscriber of the create,
        /// show-contents and preview-card events.
        /// </summary>
        protected override void CleanEvents()
        {
            base.CleanEvents();

            onPressedCreatePortfolioButton = null;
            onPressedShowContentsButton = null;
            onPressedPortfolioPreviewCard = null;
        }

        protected override void CleanConnectionEvents()
        {
            base.CleanConnectionEvents();
        }

        protected override void CleanCacheRequests()
        {
            base.CleanCacheRequests();
        }
        #endregion Clean

        #region Events
        /// <summary>
        /// Raised with the current strategy type when the enabled create button is pressed;
        /// CleanEvents resets it to null.
        /// </summary>
        public event Action<StrategyType> onPressedCreatePortfolioButton;
        #endregion Events
    }
}
