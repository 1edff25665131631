/*
 * Shows a portfolio's statistics next to a benchmark on a card that opens over the portfolio, then
 * fetches and draws a small preview chart of the securities it holds. Opening places the card at
 * the portfolio and starts the show animation. The name and cash texts are typed out while the
 * stats panel fades in, and only when that tween ends is preview data requested. A successful
 * response fills _dictPortfolioPreviewCardBusinessObjects with pooled security and group objects,
 * fills the benchmark and alpha/beta columns, and fades the preview in. Closing aborts requests,
 * fades everything out and returns the pooled objects. Most values are read at the index
 * floor(currentStep) or under the key currentDate from the card attributes, and a null
 * _analysedPortfolio is how late callbacks detect that the card was closed.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Beltato.Backend.Request;
using Beltato.Optimization.Render;
using Beltato.Static;
using Beltato.Static.Popup;
using TMPro;
using UnityEngine;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// The tween services are created in AInitialize, and most methods dereference them or the
    /// serialized references, so AInitialize must run before the card is opened, animated or
    /// cleaned.
    /// </summary>
    public class CompetePortfolioInfoCard : InfoCard
    {
        /// <summary>
        /// Two-column table, with the portfolio in the first column and the benchmark in the
        /// second. InitializeInfoCardInformationPanel gives it five rows, and the text starts
        /// hidden.
        /// </summary>
        [Header("Info Card Content")]

        [SerializeField]
        protected InfoCardInformationPanel _informationPanel = null;

        /// <summary>
        /// The name and cash texts start at alpha 0 and are revealed character by character in
        /// ShowPortfolioInformationAnimation.
        /// </summary>
        [Header("Texts Meshes")]
        [SerializeField]
        protected TextMeshPro _portfolioNameText = null;

        [SerializeField]
        protected TextMeshPro _portfolioCashText = null;

        [SerializeField]
        protected TextMeshPro _showContentsText = null;

        /// <summary>
        /// AdjustUnnalocatedCashHeaderTextPosition places the header text relative to this text's
        /// position and rendered width.
        /// </summary>
        [SerializeField]
        protected TextMeshPro _unnalocatedCashValueText = null;

        [SerializeField]
        protected TextMeshPro _unnalocatedCashHeaderText = null;

        /// <summary>
        /// Holds the loading message, then "Not Available" if a request fails. SetAlpha fades it
        /// through its material colour when the shader has one.
        /// </summary>
        [SerializeField]
        protected TextMeshPro _numberSecuritiesText = null;

        /// <summary>
        /// Starts DEACTIVATED. ActivateShowContentButton wires its press handler and the preview
        /// card's tap handler.
        /// </summary>
        [Header("Buttons")]
        [SerializeField]
        protected CompeteInfoCardButton _showContentsButton = null;

        /// <summary>
        /// Raised by the show-contents button when the portfolio is not in the SELECTED state. A
        /// null portfolio is passed through as null.
        /// </summary>
        public System.Action<Portfolio> onPressedShowContentsButton = null;

        /// <summary>
        /// Raised when the preview card is tapped and the portfolio is not SELECTED. A tap on a
        /// SELECTED portfolio closes the card instead.
        /// </summary>
        public System.Action<Portfolio> onPressedPortfolioPreviewCard = null;

        /// <summary>
        /// Faded through the "_Alpha" shader float, not through the material colour.
        /// </summary>
        [Header("Others")]
        [SerializeField]
        protected MeshRenderer _cardBordersRenderer = null;

        [SerializeField]
        protected Renderer _infoCardBackground = null;

        [SerializeField]
        protected MeshRenderer _showContentsRenderer = null;

        /// <summary>
        /// Looping loading animation. It plays while preview data is awaited and stops on success
        /// or failure.
        /// </summary>
        [SerializeField]
        protected InfoCardHandheld _handHeld = null;

        /// <summary>
        /// Receives the spawned securities and groups, and its simpleSecurityFactory both creates
        /// and despawns the equity objects.
        /// </summary>
        [SerializeField]
        protected PortfolioPreviewCard _portfolioPreviewCard = null;

        /// <summary>
        /// The enabled flag of this sprite doubles as the timeout indicator state that
        /// IsTimeOutEnabled reports.
        /// </summary>
        [SerializeField]
        protected SpriteRenderer _timeOutSprite = null;

        [SerializeField]
        protected TextMeshPro _timeOutText = null;

        /// <summary>
        /// Width and height handed to the preview card in AInitialize as its Vector2 size.
        /// </summary>
        protected const float _PreviewCardWidth = 4.7146f;

        protected const float _PreviewCardHeight = 2.2476f;

        /// <summary>
        /// These two backgrounds may be left unassigned, and SetAlpha checks them for null.
        /// </summary>
        [Header("Portfolio Preview Background")]
        [SerializeField]
        protected Renderer _previewCardUpperBackground = null;

        [SerializeField]
        protected Renderer _previewCardLowerBackground = null;

        protected const float _MinUnallocatedCash = 10000.0f;

        /// <summary>
        /// Called by HandlerPageRequestDataSucess. Both page callbacks are cleared on hide and in
        /// CleanEvents, so a response that arrives after closing goes nowhere.
        /// </summary>
        protected Action<CompetePaginationObject> _onPageRequestSucess = null;

        protected Action<RequestErrorType, string> _onPageRequestFailed = null;

        /// <summary>
        /// Pooled preview objects keyed by kind: EQUITY entries first, then SECURITY_GROUP entries
        /// that are built from them. Each successful preview replaces it, and
        /// ClearPortfolioPreviewCard returns its contents to the pools.
        /// </summary>
        protected Dictionary<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> _dictPortfolioPreviewCardBusinessObjects = new Dictionary<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>>();

        protected DateTime _currentDate = default;

        /// <summary>
        /// Set to null when the close animation finishes and in Clean. Request callbacks test it to
        /// discard responses that arrive for a card that is already closed.
        /// </summary>
        protected Portfolio _analysedPortfolio = null;

        /// <summary>
        /// Recorded from the portfolio's position on open, so that the close animation returns the
        /// card to the same spot.
        /// </summary>
        protected Vector3 _analysedPortfolioOriginalPosition = Vector3.zero;

        protected Vector3 _analysedPortfolioOriginalScale = Vector3.zero;

        /// <summary>
        /// Three independent tween services, so the timeout fade, the show/hide fade and the
        /// preview fade can run and be cancelled separately. Hiding cancels only the preview fade
        /// and retargets the others.
        /// </summary>
        protected ITweenService _timeOutTweenService;

        protected ITweenService _showHideInfoTweenService;

        protected ITweenService _showPreviewContentsTweenService;

        /// <summary>
        /// An `as` cast, so it is null when the attributes have another type. Nearly every update
        /// reads currentStep or currentDate through it, so the attributes are expected to derive
        /// from BaseCompetePortfolioInfoCardAttributes.
        /// </summary>
        protected BaseCompetePortfolioInfoCardAttributes _baseCompetePortfolioAttributes => _infoAttributes as BaseCompetePortfolioInfoCardAttributes;

        /// <summary>
        /// The tween services are created before anything that may animate. The texts, panel and
        /// timeout indicator are then forced invisible, and the show animation later brings them
        /// in. base.AInitialize runs last.
        /// </summary>
        public override void AInitialize()
        {
            _timeOutTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory
                .Create();
            _showHideInfoTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory
                .Create();
            _showPreviewContentsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory
                .Create();
            _handHeld.AInitialize();
            // The preview card uses RISK and RETURN as its two axis types. These match the axis
            // values set on each spawned security and group.
            _portfolioPreviewCard.AInitialize(Card.AxisValueType.RISK, Card.AxisValueType.RETURN, new Vector2(_PreviewCardWidth, _PreviewCardHeight));
            InitializeInformationRendering();
            _showContentsButton.AInitialize();
            _showContentsButton.SetCurrentState(CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
            InitializeTimeOut();
            _numberSecuritiesText.text = "Loading Securities..";
            base.AInitialize();
        }

        /// <summary>
        /// Builds the preview objects for the current date from one page of data. The previous
        /// dictionary is replaced without being despawned, and only ClearPortfolioPreviewCard
        /// returns those objects to their pools.
        /// </summary>
        protected virtual void InstantiatePortfolioPreviewSimpleObjects(CompetePaginationObject p_requestData)
        {
            _dictPortfolioPreviewCardBusinessObjects = new Dictionary<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>>();
            // When the page carries security groups, equities become small fixed-size dots and the
            // groups carry the summary values, so the equities are not sized by market data.
            bool __hasAvailableGroups = p_requestData.listSecurityGroupPageData != null && p_requestData.listSecurityGroupPageData.Count > 0;

            if (p_requestData.listSecurityPageData != null)
            {
                for (int i = 0; i < p_requestData.listSecurityPageData.Count; i++)
                {
                    PredefinedSecurityPaginationObject predefinedSecurityPageData = p_requestData.listSecurityPageData[i];


                    // Only securities that have data for the attributes' currentDate are spawned.
                    // Securities without it are skipped entirely and cannot count toward any
                    // group.
                    if (predefinedSecurityPageData.dictDataPerDate != null && predefinedSecurityPageData.dictDataPerDate.ContainsKey(_baseCompetePortfolioAttributes.currentDate))
                    {
                        Security.SecurityType __securityType;

                        // On a failed parse the error is only logged, and __securityType keeps its
                        // default enum value, which is then passed to the factory.
                        if (!Enum.TryParse(
                            SecurityUtils.SnakeCaseAllCaps(predefinedSecurityPageData.securityType),
                            out __securityType))
                        {
                            Debug.LogError($"Missing SecurityType: {predefinedSecurityPageData.securityType}");
                        }
                        SimplePredefinedSecurity __simpleSecurity =
                            _portfolioPreviewCard.simpleSecurityFactory.SimpleSecurityFromSecurityType(__securityType);

                        __simpleSecurity.SetAxisValue(Card.AxisValueType.RETURN, predefinedSecurityPageData.dictDataPerDate[_baseCompetePortfolioAttributes.currentDate].cumulativeReturn);
                        __simpleSecurity.SetAxisValue(Card.AxisValueType.RISK, predefinedSecurityPageData.dictDataPerDate[_baseCompetePortfolioAttributes.currentDate].cumulativeRisk);

                        // Without groups, the dot size is sqrt(sharesOutstanding/1e6·0.0005 ·
                        // closePrice·0.02) · regionFactor / 5.5625. For example, 50,000,000 shares
                        // at a price of 100 give 0.025 · 2 = 0.05, whose square root is 0.2236, so
                        // the size is 0.2236 · factor / 5.5625 ≈ 0.040 · factor.
                        float __priceCompositeUnits = 0.02f;
                        float __sharesOutstandingUnits = 0.0005f;
                        float __sizeAxis = predefinedSecurityPageData.dictDataPerDate[_baseCompetePortfolioAttributes.currentDate].sharesOutstanding / 1000000f * __sharesOutstandingUnits;
                        float __priceAxis = predefinedSecurityPageData.dictDataPerDate[_baseCompetePortfolioAttributes.currentDate].closePrice * __priceCompositeUnits;
                        float kForMileCalculation = 4.0625f;
                        float __finalSize = 0.0f;
                        if (!__hasAvailableGroups)
                        {
                                __finalSize = Mathf.Sqrt(__sizeAxis * __priceAxis) * StatsCalculator.GetSquareConversionFactorForRegion(predefinedSecurityPageData.region) / (1.5f + kForMileCalculation);
                        } else
                        {
                            __finalSize = 0.1f;
                        }
                        __simpleSecurity.AInitializePredefined(predefinedSecurityPageData, __finalSize, __hasAvailableGroups, GetColorForEquityPageData(predefinedSecurityPageData));
                        __simpleSecurity.HideSymbolText();
                        if (!_dictPortfolioPreviewCardBusinessObjects.ContainsKey(SimpleBusinessObject.SimpleBusinessObjectType.EQUITY))
                        {
                            _dictPortfolioPreviewCardBusinessObjects.Add(SimpleBusinessObject.SimpleBusinessObjectType.EQUITY, new List<SimpleBusinessObject>());
                        }

                        // The overlay layer is applied to the object and all its children.
                        // ClearPortfolioPreviewCard puts the objects back on "Default" before they
                        // return to the pool.
                        AUtilities.SetLayerRecursively(__simpleSecurity.gameObject, "3dOverlay");
                        _dictPortfolioPreviewCardBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY].Add(__simpleSecurity);
                    }
                }
            }

            // Groups are built only if at least one equity was spawned, because each group's
            // values are averaged from the spawned equities.
            if (p_requestData.listSecurityGroupPageData != null && _dictPortfolioPreviewCardBusinessObjects.ContainsKey(SimpleBusinessObject.SimpleBusinessObjectType.EQUITY))
            {
                for (int i = 0; i < p_requestData.listSecurityGroupPageData.Count; i++)
                {
                    SecurityGroupPaginationObject __securityGroupPageData = p_requestData.listSecurityGroupPageData[i];
                    List<string> __listEquityCusips = __securityGroupPageData.listSecurityCUSIPs;

                    float __averageCumulativeReturn = 0.0f;
                    float __averageCumulativeRisk = 0.0f;

                    // Missing CUSIPs are logged but still count in the divisor below. For a group
                    // of 4 CUSIPs where 3 are found with returns 0.1, 0.2 and 0.3, the average
                    // return is 0.6 / 4 = 0.15. An empty CUSIP list divides 0 by 0, which gives
                    // NaN in float arithmetic.
                    for (int j = 0; j < __listEquityCusips.Count; j++)
                    {
                        // This is a linear search over the spawned equities for each CUSIP. Every
                        // entry in the EQUITY list is cast to SimplePredefinedSecurity.
                        SimplePredefinedSecurity __simpleEqutiy = (SimplePredefinedSecurity)_dictPortfolioPreviewCardBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.EQUITY].Find(x => (x as SimplePredefinedSecurity).GetCusip() == __listEquityCusips[j]);

                        if (__simpleEqutiy != null)
                        {
                            __averageCumulativeReturn += __simpleEqutiy.GetAxisValue(Card.AxisValueType.RETURN);
                            __averageCumulativeRisk += __simpleEqutiy.GetAxisValue(Card.AxisValueType.RISK);
                        }
                        else
                        {
                            Debug.Log($"EQUITY CUSIP OF GROUP DOESN'T EXIST: {__listEquityCusips[j]}");
                        }
                    }

                    // Taken from the SIMPLE_SECURITY_GROUP pool, and returned to the same pool in
                    // ClearPortfolioPreviewCard.
                    SimpleSecurityGroup __simpleSecurityGroup = PoolManager.Instance.Spawn(PoolManager.PoolType.SIMPLE_SECURITY_GROUP).GetComponent<SimpleSecurityGroup>();
                    __simpleSecurityGroup.SetAxisValue(Card.AxisValueType.RETURN, (__averageCumulativeReturn / __listEquityCusips.Count));
                    __simpleSecurityGroup.SetAxisValue(Card.AxisValueType.RISK, (__averageCumulativeRisk / __listEquityCusips.Count));
                    __simpleSecurityGroup.SetBusinessObjectType(SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP);
                    // Receives the group number, the group's position i in the page list, and its
                    // CUSIP list.
                    __simpleSecurityGroup.AInitialize(__securityGroupPageData.groupNumber, i, __securityGroupPageData.listSecurityCUSIPs);

                    if (!_dictPortfolioPreviewCardBusinessObjects.ContainsKey(SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP))
                    {
                        _dictPortfolioPreviewCardBusinessObjects.Add(SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP, new List<SimpleBusinessObject>());
                    }

                    AUtilities.SetLayerRecursively(__simpleSecurityGroup.gameObject, "3dOverlay");
                    _dictPortfolioPreviewCardBusinessObjects[SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP].Add(__simpleSecurityGroup);
                }
            }
        }

        /// <summary>
        /// The close button stays disabled until the show animation completes, so the card cannot
        /// be closed halfway open. The text reveal and data fetch start together with the card
        /// animation.
        /// </summary>
        private void StartOpenInfoCardAnimation(Portfolio p_portfolio, bool p_canEditContents, Action p_callbackFinish)
        {
            DisableCloseButton();
            Vector3 __minicardPosition = p_portfolio.transform.position;
            transform.position = __minicardPosition;

            EnableInfoCard(true);

            _analysedPortfolioOriginalPosition = __minicardPosition;
            ShowPortfolioInformationAnimation();
            StartShowInfoCardAnimation(__minicardPosition,
                () =>
                {
                    EnableCloseButton();
                    p_callbackFinish?.Invoke();
                },
                (p_value) =>
                {
                    // The exit trigger receives the animation progress multiplied by
                    // ANIMATION_DURATION, while the card itself receives the raw progress as its
                    // alpha.
                    onRequestSetInfoCardExitTriggerAlpha?.Invoke(p_value * ANIMATION_DURATION);
                    SetAlpha(p_value);
                }
            );
        }

        /// <summary>
        /// Required requests are aborted before the fade-out, so a pending preview response is
        /// dropped rather than landing on a closing card.
        /// </summary>
        public override void CloseInfoCard(bool p_isCancel = false)
        {
            base.CloseInfoCard();
            ConnectorManager.BeltatoAPI.Compete.AbortRequestProcess(RequestProcessType.REQUIRED, 2);
            StartHideInfoCardAnimation(p_isCancel);
        }

        /// <summary>
        /// Fades the texts while the card animates back to the portfolio's recorded position. Only
        /// when that completes is the card disabled, _analysedPortfolio cleared and
        /// onFinishedCloseInfoCard raised with the cancel flag.
        /// </summary>
        protected virtual void StartHideInfoCardAnimation(bool p_isCancel)
        {
            HidePortfolioInformationAnimation();
            StartCloseInfoCardAnimation(_analysedPortfolioOriginalPosition,
            () =>
            {
                EnableInfoCard(false);
                _analysedPortfolio = null;

                onFinishedCloseInfoCard?.Invoke(_infoCardType, CreateInfoCardLeaveAttributes(p_isCancel));
            },
            (p_value) =>
            {
                onRequestSetInfoCardExitTriggerAlpha?.Invoke(p_value * ANIMATION_DURATION);
                SetAlpha(p_value);
            });
        }

        /// <summary>
        /// Sets only the alpha channel to zero and keeps each text's colour, so that later fades
        /// restore the same colour.
        /// </summary>
        protected virtual void InitializeInformationRendering()
        {
            _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, 0.0f);
            _portfolioCashText.color = new Color(_portfolioCashText.color.r, _portfolioCashText.color.g, _portfolioCashText.color.b, 0.0f);
            _unnalocatedCashValueText.color = new Color(_unnalocatedCashValueText.color.r, _unnalocatedCashValueText.color.g, _unnalocatedCashValueText.color.b, 0.0f);

            InitializeInfoCardInformationPanel();
        }

        /// <summary>
        /// Waits two frames before measuring, so that renderedWidth reflects the newly set text.
        /// The header is then placed 0.1 units left of (value x − value width). For example, a
        /// value at x = 3 with width 1.2 puts the header at x = 1.7.
        /// </summary>
        protected void AdjustUnnalocatedCashHeaderTextPosition()
        {
            Timer.WaitFrames(2, () =>
            {
                Vector3 __unnalocatedCashHeaderTextPosition = _unnalocatedCashHeaderText.rectTransform.localPosition;
                __unnalocatedCashHeaderTextPosition.x = _unnalocatedCashValueText.transform.localPosition.x - _unnalocatedCashValueText.renderedWidth - 0.1f;
                _unnalocatedCashHeaderText.rectTransform.localPosition = __unnalocatedCashHeaderTextPosition;
            });
        }

        /// <summary>
        /// Defines the five rows that every portfolio and benchmark update addresses by LineType. A
        /// row missing here would be missing for GetLine in every later update.
        /// </summary>
        protected void InitializeInfoCardInformationPanel()
        {
            string __firstColumnTitle = "YOUR PORTFOLIO";
            string __secondColumnTitle = "BENCHMARK";
            List<InfoCardInformationPanel.LineDataStruct> __lines = new List<InfoCardInformationPanel.LineDataStruct>()
            {
                new InfoCardInformationPanel.LineDataStruct
                {
                    lineType = InfoCardInformationLine.LineType.CUMULATIVE_RETURN,
                    label = "Cumulative Return"
                },
                new InfoCardInformationPanel.LineDataStruct
                {
                    lineType = InfoCardInformationLine.LineType.GAIN,
                    label = "Gain"
                },
                new InfoCardInformationPanel.LineDataStruct
                {
                    lineType = InfoCardInformationLine.LineType.PERIODIC_RETURN,
                    label = "Periodic Return"
                },
                new InfoCardInformationPanel.LineDataStruct
                {
                    lineType = InfoCardInformationLine.LineType.RISK,
                    label = "Risk"
                },
                new InfoCardInformationPanel.LineDataStruct
                {
                    lineType = InfoCardInformationLine.LineType.SHARPE_RATIO,
                    label = "Sharpe Ratio"
                }
            };

            _informationPanel.Initialize(__firstColumnTitle, __secondColumnTitle, __lines, string.Empty, string.Empty, ModeType.COMPETE);
            // The panel text stays invisible until DoTextAnimation in the show tween raises it.
            _informationPanel.SetTextAlpha(0.0f);
        }

        /// <summary>
        /// The portfolio column is filled at once and the benchmark column is blanked. The
        /// benchmark values arrive later, from GetPortfolioPreviewSuccess.
        /// </summary>
        protected virtual void UpdateInformationForAnalysedPortfolio(bool p_canEditContents, CompositeIndexSerializedData p_benchmarkCompositeIndexData, params object[] p_args)
        {
            UpdatePortfolioCashText();
            UpdatePortfolioInformation();
            EmptyBenchmarkInformation();

            UpdateAlphaAndBetaText();
        }

        /// <summary>
        /// Each row reads the portfolio data lists at index floor(currentStep), so those lists must
        /// be longer than the current step.
        /// </summary>
        protected void UpdatePortfolioInformation()
        {
            UpdatePortfolioCumulativeReturnText();
            UpdatePortfolioGainText();
            UpdatePortfolioAveragePeriodicReturnText();
            UpdatePortfolioRiskText();
            UpdatePortfolioSharpeRatioText();
        }

        /// <summary>
        /// Reads the serialized benchmark lists at floor(currentStep). For example, a step of 3.7
        /// reads index 3. Null data blanks the benchmark column instead.
        /// </summary>
        protected void UpdateBenchmarkInformation(CompositeIndexSerializedData p_benchmarkCompositeIndexData)
        {
            Debug.Log($"UPDATE BENCHMARK INFO DUPLICATION INDEXDATA");
            if (p_benchmarkCompositeIndexData != null)
            {
                float __cumulativeReturn = p_benchmarkCompositeIndexData.listReturn[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];
                float __gain = p_benchmarkCompositeIndexData.listGain[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];
                float __averagePeriodicReturn = p_benchmarkCompositeIndexData.listAveragePeriodicReturn[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];
                float __risk = p_benchmarkCompositeIndexData.listRisk[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];
                float __sharpeRatio = p_benchmarkCompositeIndexData.listSharpeRatio[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];

                SetBenchmarkInformation(__cumulativeReturn, __gain, __averagePeriodicReturn, __risk, __sharpeRatio);
            }
            else
            {
                EmptyBenchmarkInformation();
            }
        }

        protected void EmptyBenchmarkInformation()
        {
            EmptyBenchmarkCumulativeReturnText();
            EmptyBenchmarkGainText();
            EmptyBenchmarkAveragePeriodicReturnText();
            EmptyBenchmarkRiskText();
            EmptyBenchmarkSharpeRatioText();
        }

        /// <summary>
        /// Looks up the benchmark's per-date values for currentDate. If the date is missing, the
        /// dictionary is null, or the portfolio is a STRATEGY, the benchmark column shows dashes.
        /// </summary>
        protected void UpdateBenchmarkInformation(CompositeIndexPaginationObject p_benchmarkCompositeIndexData)
        {

            CompositeIndexPaginationObject.PerDateData __indextPageDateData = new CompositeIndexPaginationObject.PerDateData();

            bool __foundPageData = false;
            if (p_benchmarkCompositeIndexData.dictDataPerDate != null)
            {
                __foundPageData = p_benchmarkCompositeIndexData.dictDataPerDate.TryGetValue(_baseCompetePortfolioAttributes.currentDate, out __indextPageDateData);
            }
            if (__foundPageData && _analysedPortfolio.GetPortfolioData().portfolioType != PortfolioType.STRATEGY)
            {
                float __cumulativeReturn = __indextPageDateData.cumulativeReturn;
                float __gain = __indextPageDateData.gain;
                float __averagePeriodicReturn = __indextPageDateData.averagePeriodicReturn;
                float __risk = __indextPageDateData.cumulativeRisk;
                float __sharpeRatio = __indextPageDateData.sharpeRatio;

                SetBenchmarkInformation(__cumulativeReturn, __gain, __averagePeriodicReturn, __risk, __sharpeRatio);
            }
            else
            {
                EmptyBenchmarkInformation();
            }
        }

        /// <summary>
        /// STRATEGY portfolios have no benchmark comparison, so they get dashes in both the
        /// benchmark column and the alpha/beta text.
        /// </summary>
        protected void SetBenchmarkInformation(float p_cumulativeReturn, float p_gain, float p_averagePeriodicReturn, float p_risk, float p_sharpeRatio)
        {
            if (_analysedPortfolio.GetPortfolioData().portfolioType != PortfolioType.STRATEGY)
            {
                UpdateBenchmarkCumulativeReturnText(p_cumulativeReturn);
                UpdateBenchmarkGainText(p_gain);
                UpdateBenchmarkAveragePeriodicReturnText(p_averagePeriodicReturn);
                UpdateBenchmarkRiskText(p_risk);
                UpdateBenchmarkSharpeRatioText(p_sharpeRatio);
            }
            else
            {
                EmptyBenchmarkInformation();
                EmptyAlphaAndBetaText();
            }
        }

        protected virtual void UpdatePortfolioNameText()
        {
        }

        /// <summary>
        /// The "###,###,###,###" pattern renders 0 as an empty string, which is why zero is written
        /// out as "0". For example, 1234567.8 becomes "1,234,568", prefixed with the user's
        /// currency symbol.
        /// </summary>
        protected void UpdatePortfolioCashText()
        {
            float __portfolioCashValue = _analysedPortfolio.GetPortfolioData().listMarketValue[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];
            string __portfolioCashString = "0";

            if (__portfolioCashValue != 0)
            {
                __portfolioCashString = __portfolioCashValue.ToString("###,###,###,###");
            }

            _portfolioCashText.text = $"{BeltatoBackend.instance.UserManager.GetCurrencySymbol()}" + __portfolioCashString;

            var __portfolioCashTextColor = _portfolioCashText.color;

            // The text colour follows the sign of total gains at the current step: long colour
            // when positive, short colour when negative, the mode-adjusted label colour when zero.
            // The existing alpha is kept so that fades are not undone.
            if (_analysedPortfolio.GetPortfolioData().listTotalGains[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)] > 0)
            {
                __portfolioCashTextColor = GridColors.LongPositionColor;
            }
            else if (_analysedPortfolio.GetPortfolioData().listTotalGains[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)] < 0)
            {
                __portfolioCashTextColor = GridColors.ShortPositionColor;
            }
            else
            {
                __portfolioCashTextColor = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode();
            }

            _portfolioCashText.color = new Color(__portfolioCashTextColor.r, __portfolioCashTextColor.g, __portfolioCashTextColor.b, _portfolioCashText.color.a);
        }

        protected void UpdatePortfolioCumulativeReturnText()
        {
            float __cumulativeReturn = _analysedPortfolio.GetPortfolioData().listReturn[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];
            // A fraction is shown as a percent with two decimals. For example, 0.0534 becomes
            // "5.34%".
            _informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetFirstColumnValue($"{(__cumulativeReturn * 100.0f).ToString("0.00")}%");
        }

        protected void UpdatePortfolioGainText()
        {
            float __gain = _analysedPortfolio.GetPortfolioData().listPeriodicTotalGains[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];

            // Gains that round to zero, such as 0.4, would format to an empty string with the #
            // pattern, so they are shown as a currency "0". For example, −1234.6 shows as
            // "-1,235".
            if (Mathf.RoundToInt(__gain) != 0)
            {
                _informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetFirstColumnValue($"{BeltatoBackend.instance.UserManager.GetCurrencySymbol()}{__gain.ToString("###,###,###,###")}");
            }
            else
            {
                _informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetFirstColumnValue($"{BeltatoBackend.instance.UserManager.GetCurrencySymbol()}0");
            }
        }

        protected void UpdatePortfolioRiskText()
        {
            // For example, a risk of 0.1234 shows as "12.34%".
            float __risk = _analysedPortfolio.GetPortfolioData().listRisk[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)] * 100.0f;
            _informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetFirstColumnValue(__risk.ToString("0.00") + "%");
        }

        protected void UpdatePortfolioAveragePeriodicReturnText()
        {
            float __averagePeriodicreturn = _analysedPortfolio.GetPortfolioData().listAveragePeriodicReturns[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];

            // Zero keeps the default ToString result and shows "0%". Otherwise the value is
            // scaled, so 0.0123 shows as "1.23%".
            string __valueString = __averagePeriodicreturn.ToString();
            if (__averagePeriodicreturn != 0)
            {
                __valueString = (__averagePeriodicreturn * 100.0f).ToString("0.00");
            }
            _informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetFirstColumnValue($"{__valueString}%");
        }

        protected void UpdatePortfolioSharpeRatioText()
        {
            // Read at floor(currentStep) and shown with two decimals, without any STRATEGY check.
            _informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetFirstColumnValue(_analysedPortfolio.GetPortfolioData().listSharpeRatio[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)].ToString("0.00"));
        }

        protected void UpdateBenchmarkCumulativeReturnText(float p_cumulativeReturn)
        {
            string __cumulativeReturnString = InfoCardUtils.ResolvePercentage(p_cumulativeReturn);

            _informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetSecondColumnValue(__cumulativeReturnString);
        }

        protected void EmptyBenchmarkCumulativeReturnText()
        {
            _informationPanel.GetLine(InfoCardInformationLine.LineType.CUMULATIVE_RETURN).SetSecondColumnValue("-");
        }

        protected void UpdateBenchmarkGainText(float p_gain)
        {
            // The currency symbol is placed inside the format string, and an exact zero is then
            // replaced with the currency symbol followed by "0".
            string __gain = InfoCardUtils.ResolveValue(p_gain, $"{BeltatoBackend.instance.UserManager.GetCurrencySymbol()}###,###,###,###0");


            if(p_gain == 0)
            {
                __gain = $"{BeltatoBackend.instance.UserManager.GetCurrencySymbol()}0";
            }
            _informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetSecondColumnValue(__gain);
        }

        protected void EmptyBenchmarkGainText()
        {
            _informationPanel.GetLine(InfoCardInformationLine.LineType.GAIN).SetSecondColumnValue("-");
        }

        protected void UpdateBenchmarkAveragePeriodicReturnText(float p_averagePeriodicReturn)
        {
            string __averagePeriodicReturnString = InfoCardUtils.ResolvePercentage(p_averagePeriodicReturn);
            _informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetSecondColumnValue(__averagePeriodicReturnString);
        }

        protected void EmptyBenchmarkAveragePeriodicReturnText()
        {
            _informationPanel.GetLine(InfoCardInformationLine.LineType.PERIODIC_RETURN).SetSecondColumnValue("-");
        }

        protected void UpdateBenchmarkRiskText(float p_risk)
        {
            string __risk = InfoCardUtils.ResolvePercentage(p_risk);
            _informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetSecondColumnValue(__risk);
        }

        protected void EmptyBenchmarkRiskText()
        {
            _informationPanel.GetLine(InfoCardInformationLine.LineType.RISK).SetSecondColumnValue("-");
        }

        protected void UpdateBenchmarkSharpeRatioText(float p_sharpeRatio)
        {
            string __sharpeRatio = InfoCardUtils.ResolveValue(p_sharpeRatio, "0.00");
            _informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetSecondColumnValue(__sharpeRatio);
        }

        protected void EmptyBenchmarkSharpeRatioText()
        {
            _informationPanel.GetLine(InfoCardInformationLine.LineType.SHARPE_RATIO).SetSecondColumnValue("-");
        }

        /// <summary>
        /// Reads alpha and beta from the portfolio's own lists at floor(currentStep). The overload
        /// below then applies the STRATEGY rule.
        /// </summary>
        protected void UpdateAlphaAndBetaText()
        {
            float __alphaValue = _analysedPortfolio.GetPortfolioData().listAlpha[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];
            float __betaValue = _analysedPortfolio.GetPortfolioData().listBeta[Mathf.FloorToInt(_baseCompetePortfolioAttributes.currentStep)];

            UpdateAlphaAndBetaText(__alphaValue, __betaValue);
        }

        protected void UpdateAlphaAndBetaText(float p_alphaValue, float p_betaValue)
        {
            string __alphaValue = InfoCardUtils.ResolvePercentage(p_alphaValue);
            string __betaValue = InfoCardUtils.ResolveValue(p_betaValue, "0.00");
            // STRATEGY portfolios never show alpha and beta, even when values exist.
            if (_analysedPortfolio.GetPortfolioData().portfolioType != PortfolioType.STRATEGY)
            {
                _informationPanel.UpdateBeltaToText(__alphaValue, __betaValue);
            }
            else
            {
                EmptyAlphaAndBetaText();
            }
        }

        protected void EmptyAlphaAndBetaText()
        {
            _informationPanel.UpdateBeltaToText("-", "-");
        }

        /// <summary>
        /// Takes alpha and beta from the page data for currentDate. If the dictionary is null or
        /// the date is missing, dashes are shown.
        /// </summary>
        protected void UpdateAlphaAndBetaText(PortfolioPaginationObject p_portfolioPageData)
        {
            PortfolioPaginationObject.PerDateData __portfolioPageDateData = new PortfolioPaginationObject.PerDateData();

            bool __foundPageData = false;
            if (p_portfolioPageData.dictDataPerDate != null)
            {
                __foundPageData = p_portfolioPageData.dictDataPerDate.TryGetValue(_baseCompetePortfolioAttributes.currentDate, out __portfolioPageDateData);
            }

            if (__foundPageData)
            {
                UpdateAlphaAndBetaText(__portfolioPageDateData.alpha, __portfolioPageDateData.beta);
            }
            else
            {
                EmptyAlphaAndBetaText();
            }
        }

        /// <summary>
        /// Only the first composite index in the page is used as the benchmark. Portfolio page data
        /// is matched to the analysed portfolio by unique ID, and the method throws if the card has
        /// no analysed portfolio.
        /// </summary>
        protected void UpdateBenchmarkAndAlphaAndBetaInformation(CompetePaginationObject p_pageRequestData)
        {
            if (p_pageRequestData.listCompositeIndexPageData != null && p_pageRequestData.listCompositeIndexPageData.Count > 0)
            {
                UpdateBenchmarkInformation(p_pageRequestData.listCompositeIndexPageData[0]);
            }

            if (p_pageRequestData.listPortfolioPageData != null)
            {
                if (_analysedPortfolio != null)
                {
                    PortfolioPaginationObject __portfolioPageData = p_pageRequestData.listPortfolioPageData.Find(x => x.portfolioID == _analysedPortfolio.GetUniqueID());
                    UpdateAlphaAndBetaText(__portfolioPageData);
                }
                else
                {
                    throw new ArgumentNullException($"Anlysed Portfolio for {_infoCardType} is null");
                }
            }
        }

        /// <summary>
        /// Captures the full name and cash strings first; they must already be set when this is
        /// called. The tween then reveals floor(p · length) characters of each: for a 6-letter name
        /// at p = 0.5, the first 3 letters show. The preview request starts only when this
        /// 0.5-second reveal ends.
        /// </summary>
        public virtual void ShowPortfolioInformationAnimation()
        {
            _portfolioNameText.gameObject.SetActive(true);
            _portfolioCashText.gameObject.SetActive(true);
            _unnalocatedCashValueText.gameObject.SetActive(true);

            string __portfolioNameString = _portfolioNameText.text;
            string __portfolioValueString = _portfolioCashText.text;

            float __duration = 0.5f;
            ShowHandheld(__duration);
            _showHideInfoTweenService.StartNewTween(0.0f, 1.0f, __duration, EaseType.LINEAR,
                (p_value) =>
                {
                    int __displayLength = Mathf.FloorToInt(p_value * __portfolioNameString.Length);
                    _portfolioNameText.text = __displayLength < __portfolioNameString.Length ? __portfolioNameString.Remove(__displayLength) : __portfolioNameString;
                    _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);

                    __displayLength = Mathf.FloorToInt(p_value * __portfolioValueString.Length);
                    _portfolioCashText.text = __displayLength < __portfolioValueString.Length ? __portfolioValueString.Remove(__displayLength) : __portfolioValueString;
                    _portfolioCashText.color = new Color(_portfolioCashText.color.r, _portfolioCashText.color.g, _portfolioCashText.color.b, p_value);

                    _informationPanel.DoTextAnimation(p_value);
                },
                () =>
                {
                    GetPortfolioPreviewData();
                });
        }

        /// <summary>
        /// Drops the page callbacks and stops the preview fade, so nothing repopulates the card
        /// during the fade-out. The fade starts from the name text's current alpha, so a half-shown
        /// card fades from where it is.
        /// </summary>
        protected virtual void HidePortfolioInformationAnimation()
        {
            _onPageRequestSucess = null;
            _onPageRequestFailed = null;
            _showPreviewContentsTweenService.CancelTween();
            if(IsTimeOutEnabled())
            {
                DisableTimeOut(ANIMATION_DURATION);
            }
            HideHandheld(ANIMATION_DURATION);
            _showHideInfoTweenService.StartNewTween(_portfolioNameText.color.a, 0.0f, ANIMATION_DURATION, EaseType.CUBIC_IN,
                (p_value) =>
                {
                    // The preview card is faded, and on completion cleared, only when it actually
                    // holds loaded contents.
                    if (_portfolioPreviewCard.HasLoadedContents())
                    {
                        _portfolioPreviewCard.SetAlpha(p_value);
                    }
                    _portfolioNameText.color = new Color(_portfolioNameText.color.r, _portfolioNameText.color.g, _portfolioNameText.color.b, p_value);
                    _portfolioCashText.color = new Color(_portfolioCashText.color.r, _portfolioCashText.color.g, _portfolioCashText.color.b, p_value);
                    _informationPanel.SetTextAlpha(p_value);
                    _numberSecuritiesText.color = new Color(_numberSecuritiesText.color.r, _numberSecuritiesText.color.g, _numberSecuritiesText.color.b, p_value);
                },
                () =>
                {
                    if (_portfolioPreviewCard.HasLoadedContents())
                    {
                        ClearPortfolioPreviewCard();
                    }
                });
        }

        /// <summary>
        /// Applies a single alpha to every visual on the card. Borders use the "_Alpha" float,
        /// backgrounds use their material colour, and texts use their vertex colour.
        /// </summary>
        public override void SetAlpha(float p_alpha)
        {
            base.SetAlpha(p_alpha);

            _informationPanel.SetTextAlpha(p_alpha);
            _informationPanel.SetBackgroundAlpha(p_alpha);

            _cardBordersRenderer.material.SetFloat("_Alpha", p_alpha);

            _portfolioPreviewCard.SetAlpha(p_alpha);

            if (_previewCardUpperBackground != null)
            {
                _previewCardUpperBackground.material.color = new Color(_previewCardUpperBackground.material.color.r,
                    _previewCardUpperBackground.material.color.g,
                    _previewCardUpperBackground.material.color.b,
                    p_alpha);
            }
            if (_previewCardLowerBackground != null)
            {
                _previewCardLowerBackground.material.color = new Color(_previewCardLowerBackground.material.color.r,
                    _previewCardLowerBackground.material.color.g,
                    _previewCardLowerBackground.material.color.b,
                    p_alpha);
            }

            _infoCardBackground.material.color = new Color(_infoCardBackground.material.color.r,
                _infoCardBackground.material.color.g,
                _infoCardBackground.material.color.b,
                p_alpha);

            Material __numberSecuritiesMaterial = _numberSecuritiesText.GetComponent<Renderer>().material;
            // Some text materials expose "_Color" and are faded through the material. Otherwise
            // the TextMeshPro vertex colour alpha is used.
            if (__numberSecuritiesMaterial.HasProperty("_Color"))
            {
                Color __numberSecuritiesColor = __numberSecuritiesMaterial.color;
                __numberSecuritiesColor.a = p_alpha;
                __numberSecuritiesMaterial.color = __numberSecuritiesColor;
            }
            else
            {
                Color __numberSecuritiesColor = _numberSecuritiesText.color;
                __numberSecuritiesColor.a = p_alpha;
                _numberSecuritiesText.color = __numberSecuritiesColor;
            }

            _unnalocatedCashHeaderText.color = new Color(_unnalocatedCashHeaderText.color.r,
                _unnalocatedCashHeaderText.color.g,
                _unnalocatedCashHeaderText.color.b,
                p_alpha);
            _portfolioNameText.color = new Color(_portfolioNameText.color.r,
                _portfolioNameText.color.g,
                _portfolioNameText.color.b,
                p_alpha);
            _portfolioCashText.color = new Color(_portfolioCashText.color.r,
                _portfolioCashText.color.g,
                _portfolioCashText.color.b,
                p_alpha);
            _showContentsText.color = new Color(_showContentsText.color.r,
                _showContentsText.color.g,
                _showContentsText.color.b,
                p_alpha);
            _unnalocatedCashValueText.color = new Color(_unnalocatedCashValueText.color.r,
                _unnalocatedCashValueText.color.g,
                _unnalocatedCashValueText.color.b,
                p_alpha);

            _showContentsButton.SetAlpha(p_alpha);
        }

        /// <summary>
        /// The same animation is stopped with a duration of 0 whenever loading succeeds or fails,
        /// so it ends at once.
        /// </summary>
        protected void ShowHandheld(float p_duration)
        {
            _handHeld.PlayHandHeldAnimation(p_duration);
        }

        protected void HideHandheld(float p_duration)
        {
            _handHeld.StopHandHeldAnimation(p_duration);
        }

        /// <summary>
        /// Hides the indicator with alpha 0, a disabled sprite and an inactive text, so
        /// IsTimeOutEnabled starts out false.
        /// </summary>
        protected void InitializeTimeOut()
        {
            SetTimeOutAlpha(0f);
            _timeOutSprite.enabled = false;
            _timeOutText.gameObject.SetActive(false);
        }

        protected bool IsTimeOutEnabled()
        {
            return _timeOutSprite.enabled;
        }

        /// <summary>
        /// Fades from the current alpha to 0 but leaves the sprite enabled and the text active.
        /// After the fade, IsTimeOutEnabled therefore still returns true.
        /// </summary>
        protected void DisableTimeOut(float p_duration)
        {
            _timeOutSprite.enabled = true;
            _timeOutText.gameObject.SetActive(true);
            float __alpha = _timeOutSprite.color.a;

            _timeOutTweenService.StartNewTween(
                __alpha,
                0f,
                p_duration,
                EaseType.CUBIC_OUT,
                (p_alpha) =>
                {
                    SetTimeOutAlpha(p_alpha);
                });
        }

        /// <summary>
        /// Always fades from 0 to 1, whatever the current alpha is.
        /// </summary>
        protected void EnableTimeOut(float p_duration)
        {
            _timeOutSprite.enabled = true;
            _timeOutText.gameObject.SetActive(true);

            _timeOutTweenService.StartNewTween(
                0f,
                1f,
                p_duration,
                EaseType.CUBIC_OUT,
                (p_alpha) =>
                {
                    SetTimeOutAlpha(p_alpha);
                });
        }

        /// <summary>
        /// The sprite's colour, alpha included, is copied to both the text's vertex colour and the
        /// text material's "_Color".
        /// </summary>
        protected void SetTimeOutAlpha(float p_alpha)
        {
            Color __color = _timeOutSprite.color;
            __color.a = p_alpha;
            _timeOutSprite.color = __color;
            _timeOutText.color = __color;
            _timeOutText.GetComponent<Renderer>().material.SetColor($"_Color", __color);
        }

        /// <summary>
        /// Maps request errors to popups. ABORTED and both timeouts show CONNECTION_TIMED_OUT,
        /// ERROR shows SERVER_NOT_FOUND, and INTERNAL_SERVER_ERROR shows CONNECTION_REFUSED. Any
        /// other error type shows no popup, and then p_callbackFinish is never called.
        /// </summary>
        protected void HandleNoConnectionCases(RequestErrorType p_errorType, string p_response = "", Action p_callbackFinish = null)
        {
            switch (p_errorType)
            {
                case RequestErrorType.ABORTED:
                case RequestErrorType.CONNECTION_TIMED_OUT:
                case RequestErrorType.TIMED_OUT:
                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.CONNECTION_TIMED_OUT), p_callbackFinish);
                    break;
                case RequestErrorType.CONNECTION_REFUSED:
                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.CONNECTION_REFUSED), p_callbackFinish);
                    break;
                case RequestErrorType.ERROR:
                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.SERVER_NOT_FOUND), p_callbackFinish);
                    break;
                case RequestErrorType.INTERNAL_SERVER_ERROR:
                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.CONNECTION_REFUSED), p_callbackFinish);
                    break;
            }
        }

        /// <summary>
        /// The show-contents collider follows the same enable flag as the rest of the card's
        /// inputs, and base decides the return value.
        /// </summary>
        public override bool EnableInputs(bool p_value, bool p_closeButton = true)
        {
            if (p_value)
            {
                _showContentsButton.EnableInputCollider();
            }
            else
            {
                _showContentsButton.DisableInputCollider();
            }
            return base.EnableInputs(p_value, p_closeButton);
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated activation never subscribes it
        /// twice.
        /// </summary>
        protected void ActivateShowContentButton()
        {
            _showContentsButton.onButtonPress -= HandleButtonPressedShowContents;
            _showContentsButton.onButtonPress += HandleButtonPressedShowContents;
            _showContentsButton.SetCurrentState(CompeteInfoCardButton.CompeteButtonState.ACTIVATED);
            _portfolioPreviewCard.onTap -= HandlePressedMinicard;
            _portfolioPreviewCard.onTap += HandlePressedMinicard;
        }

        protected void DeactivateShowContentButton()
        {
            _showContentsButton.onButtonPress -= HandleButtonPressedShowContents;
            _portfolioPreviewCard.onTap -= HandlePressedMinicard;
            _showContentsButton.SetCurrentState(CompeteInfoCardButton.CompeteButtonState.DEACTIVATED);
        }

        /// <summary>
        /// A null portfolio still raises the event, with a null argument. A SELECTED portfolio
        /// closes the card as a cancel instead.
        /// </summary>
        protected void HandleButtonPressedShowContents(FingerUpEvent p_fingerUpEvent)
        {
            if (_analysedPortfolio == null)
            {
                onPressedShowContentsButton?.Invoke(_analysedPortfolio);
            }
            else
            {
                if (_analysedPortfolio.GetPortfolioState() != Portfolio.PortfolioState.SELECTED)
                {
                    onPressedShowContentsButton?.Invoke(_analysedPortfolio);
                }
                else
                {
                    CloseInfoCard(true);
                }
            }
        }

        /// <summary>
        /// Unlike the button handler, this one has no null check for _analysedPortfolio.
        /// </summary>
        protected void HandlePressedMinicard(TapGesture p_fingerUpEvent)
        {
            if (_analysedPortfolio.GetPortfolioState() != Portfolio.PortfolioState.SELECTED)
            {
                onPressedPortfolioPreviewCard?.Invoke(_analysedPortfolio);
            }
            else
            {
                CloseInfoCard(true);
            }
        }

        protected virtual void InitializePortfolioPreviewCard()
        {
        }

        /// <summary>
        /// True when the current period starts on or before the portfolio's creation date. In that
        /// case the benchmark and alpha/beta values come from the fetched page data rather than the
        /// attributes.
        /// </summary>
        private bool ShouldUsePaginationForPortfolioPreview(CompetePortfolioInfoCardAttributes p_portfolioAttr)
        {
            DateTime __compareDate = p_portfolioAttr.timePeriodVO.currentPeriod.startDate;
            DateTime __creationDate = _analysedPortfolio.GetPortfolioData().creationDate;
            return __compareDate <= __creationDate;
        }

        private DateTime GetCompetePortfolioPreviewEndDate(CompetePortfolioInfoCardAttributes p_portfolioAttr)
        {
            return p_portfolioAttr.timePeriodVO.currentPeriod.endDate;
        }

        /// <summary>
        /// Works from _baseCompetePortfolioAttributes, not from the parameter. When the current
        /// date is on or before creation, the start is one year before the creation date, snapped
        /// to a trade date (descending for MONTHLY, ascending otherwise). Otherwise a MONTHLY start
        /// is the creation date itself, while other frequencies snap it ascending. With other
        /// attribute types, the creation date is returned.
        /// </summary>
        private DateTime GetCompetePortfolioPreviewStartDate(CompetePortfolioInfoCardAttributes p_portfolioAttr)
        {
            if (_baseCompetePortfolioAttributes is CompetePortfolioInfoCardAttributes __portfolioAttr)
            {
                if (__portfolioAttr.analysisFrequencyType == AnalysisFrequencyType.MONTHLY)
                {
                    if (__portfolioAttr.currentDate.Ticks <= _analysedPortfolio.GetPortfolioData().creationDate.Ticks)
                    {
                        return __portfolioAttr.timePeriodVO.GetClosestTradeDateDescending(_analysedPortfolio.GetPortfolioData().creationDate.AddYears(-1));
                    }
                    else
                    {
                        return _analysedPortfolio.GetPortfolioData().creationDate;
                    }
                }
                else
                {
                    if (__portfolioAttr.currentDate.Ticks <= _analysedPortfolio.GetPortfolioData().creationDate.Ticks)
                    {
                        return __portfolioAttr.timePeriodVO.GetClosestTradeDateAscending(_analysedPortfolio.GetPortfolioData().creationDate.AddYears(-1));
                    }
                    else
                    {
                        return __portfolioAttr.timePeriodVO.GetClosestTradeDateAscending(_analysedPortfolio.GetPortfolioData().creationDate);
                    }
                }
            }
            return _analysedPortfolio.GetPortfolioData().creationDate;
        }

        /// <summary>
        /// When connected, it shows the loading state and watches for connection loss while
        /// waiting. Regular portfolios request a page around the current date, and
        /// strategy-creation previews use a cached preview. With no connection, a popup is shown,
        /// then "Not Available" and the timeout indicator, and it subscribes to connection success
        /// to try once more.
        /// </summary>
        protected virtual void GetPortfolioPreviewData(string p_loadingMsg = "Loading Securities..")
        {
            if (ExternalDataManager.instance.IsConnected)
            {
                ShowHandheld(ANIMATION_DURATION);
                _numberSecuritiesText.text = p_loadingMsg;
                // Removing before adding keeps a single subscription even when this runs again
                // after a reconnect.
                ExternalDataManager.instance.onInternetConnectionLost -= HandleOnConnectionFailed;
                ExternalDataManager.instance.onInternetConnectionLost += HandleOnConnectionFailed;

                if (_baseCompetePortfolioAttributes is CompetePortfolioInfoCardAttributes __portfolioAttr)
                {
                    DateTime __startPeriodDate = GetCompetePortfolioPreviewStartDate(__portfolioAttr);
                    DateTime __endPeriodDate = GetCompetePortfolioPreviewEndDate(__portfolioAttr);
                    AnalysisFrequencyType __frequencyType = __portfolioAttr.analysisFrequencyType;

                    // A failure shows an error popup, then the card shows "Not Available" and
                    // the timeout indicator instead of sending the request again.
                    Action __getPagination = null;

                    __getPagination = () =>
                    {
                        BeltatoBackend.instance.CompeteManager.GetPagination(
                            RequestProcessType.PARALLEL,
                            CompeteConnector.TagType.COMPETE_PREVIEW,
                            _analysedPortfolio.GetUniqueID(),
                            __startPeriodDate,
                            __endPeriodDate,
                            10,
                            __portfolioAttr.timePeriodVO.GetPageIndexForDate(__portfolioAttr.currentDate, __frequencyType),
                            __frequencyType,
                            GetPortfolioPreviewSuccess,
                            () =>
                            {
                                // A failure that arrives after the card was closed is ignored,
                                // which avoids a popup for a card that is already gone.
                                if (_analysedPortfolio == null)
                                {
                                    return;
                                }
                                ExternalDataManager.instance.onInternetConnectionLost -= HandleOnConnectionFailed;
                                HandleNoConnectionCases(RequestErrorType.ERROR, "", () =>
                                {
                                    HideHandheld(0);
                                    _numberSecuritiesText.text = "Not Available";
                                    EnableTimeOut(ANIMATION_DURATION);
                                });
                            }
                            );
                    };

                    __getPagination();
                }
                else if (_baseCompetePortfolioAttributes is CompeteCreateStrategyPortfolioInfoCardAttributes)
                {
                    var __previewCreateStrategyPortfolioAttr = _baseCompetePortfolioAttributes as CompeteCreateStrategyPortfolioInfoCardAttributes;
                    BeltatoBackend.instance.CompeteManager.GetCachedCreatePortfolioPreview(
                        __previewCreateStrategyPortfolioAttr.StrategyType,
                        GetPortfolioPreviewSuccess
                        );
                }
                else
                {
                    Debug.LogError("Could not get preview data for portfolio of type: " + _baseCompetePortfolioAttributes.GetType());
                }
            }
            else
            {
                HandleNoConnectionCases(RequestErrorType.CONNECTION_TIMED_OUT, "", () =>
                {
                    HideHandheld(0);
                    _numberSecuritiesText.text = "Not Available";
                    EnableTimeOut(ANIMATION_DURATION);
                    // The retry is set up only after the user dismisses the popup.
                    // HandleOnConnectionSuccess then calls this method again.
                    ExternalDataManager.instance.onInternetConnectionSuccess -= HandleOnConnectionSuccess;
                    ExternalDataManager.instance.onInternetConnectionSuccess += HandleOnConnectionSuccess;
                });
            }
        }

        /// <summary>
        /// Unsubscribes before retrying, so each reconnection triggers at most one new request.
        /// </summary>
        private void HandleOnConnectionSuccess()
        {
            ExternalDataManager.instance.onInternetConnectionSuccess -= HandleOnConnectionSuccess;
            GetPortfolioPreviewData();
        }

        /// <summary>
        /// A response that arrives after closing is ignored. Otherwise the preview objects are
        /// built before any text update or InitializeContents, because both consume the new
        /// dictionary. Benchmark values come from the page when pagination applies, and from the
        /// attributes' serialized index data otherwise.
        /// </summary>
        protected virtual void GetPortfolioPreviewSuccess(CompetePaginationObject p_pageData)
        {
            if (_analysedPortfolio == null)
            {
                return;
            }
            ExternalDataManager.instance.onInternetConnectionLost -= HandleOnConnectionFailed;
            HideHandheld(0);
            InstantiatePortfolioPreviewSimpleObjects(p_pageData);
            UpdatePortfolioPreviewContentsTextsDetails();

            if (_baseCompetePortfolioAttributes is CompetePortfolioInfoCardAttributes)
            {
                if (ShouldUsePaginationForPortfolioPreview(_baseCompetePortfolioAttributes as CompetePortfolioInfoCardAttributes))
                {
                    UpdateBenchmarkAndAlphaAndBetaInformation(p_pageData);
                }
                else
                {
                    UpdateBenchmarkInformation((_baseCompetePortfolioAttributes as CompetePortfolioInfoCardAttributes).benchmarkCompositeIndexData);
                }
            }

            // A timeout indicator left from an earlier failure is faded out quickly, since data
            // has now arrived.
            if(IsTimeOutEnabled())
            {
                DisableTimeOut(0.1f);
            }
            _showPreviewContentsTweenService.StartNewTween(0, 1, ANIMATION_DURATION, EaseType.CUBIC_OUT, (p_value) =>
            {
                _portfolioPreviewCard.SetAlpha(p_value);
            }, null);
            _portfolioPreviewCard.InitializeContents(_dictPortfolioPreviewCardBusinessObjects, StrategyType.NONE);
        }

        protected virtual void HandlerPortfolioPreviewCardTap(TapGesture p_tapGesture)
        {
            onPressedPortfolioPreviewCard?.Invoke(_analysedPortfolio);
        }

        protected virtual void UpdatePortfolioPreviewContentsTextsDetails()
        {
        }

        /// <summary>
        /// Forwarders into the page callbacks. Those callbacks are nulled on hide, so late results
        /// are silently dropped.
        /// </summary>
        protected void HandlerPageRequestDataFail(RequestErrorType p_connectionErrorType, string p_message)
        {
            _onPageRequestFailed?.Invoke(p_connectionErrorType, p_message);
        }

        protected void HandlerPageRequestDataSucess(CompetePaginationObject p_requestData)
        {
            _onPageRequestSucess?.Invoke(p_requestData);
        }

        /// <summary>
        /// Puts each object back on the "Default" layer, resets it, and returns it to the pool that
        /// matches its kind. Kinds without a case are only reset. The dictionary is not emptied
        /// here; the next preview build replaces it.
        /// </summary>
        protected void ClearPortfolioPreviewCard()
        {
            if (_dictPortfolioPreviewCardBusinessObjects.Count != 0)
            {
                foreach (KeyValuePair<SimpleBusinessObject.SimpleBusinessObjectType, List<SimpleBusinessObject>> __portfolioPreviewBusinessObjects in _dictPortfolioPreviewCardBusinessObjects)
                {
                    for (int i = 0; i < __portfolioPreviewBusinessObjects.Value.Count; i++)
                    {
                        AUtilities.SetLayerRecursively(__portfolioPreviewBusinessObjects.Value[i].gameObject, "Default");
                        __portfolioPreviewBusinessObjects.Value[i].ResetBusinessObject();

                        switch (__portfolioPreviewBusinessObjects.Value[i].GetBusinessObjectType())
                        {
                            case SimpleBusinessObject.SimpleBusinessObjectType.STRATEGY_PORTFOLIO:
                                PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_STRATEGY_PORTFOLIO, __portfolioPreviewBusinessObjects.Value[i].gameObject);
                                break;
                            case SimpleBusinessObject.SimpleBusinessObjectType.SUB_PORTFOLIO:
                                PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_SUBPORTFOLIO, __portfolioPreviewBusinessObjects.Value[i].gameObject);
                                break;
                            case SimpleBusinessObject.SimpleBusinessObjectType.EQUITY:
                            case SimpleBusinessObject.SimpleBusinessObjectType.ETF:
                                // Equity and ETF objects came from the preview card's factory, so
                                // they go back through that factory rather than through
                                // PoolManager.
                                _portfolioPreviewCard.simpleSecurityFactory.DespawnSimpleSecurity((SimpleSecurity)__portfolioPreviewBusinessObjects.Value[i]);
                                break;
                            case SimpleBusinessObject.SimpleBusinessObjectType.SECURITY_GROUP:
                                PoolManager.Instance.Despawn(PoolManager.PoolType.SIMPLE_SECURITY_GROUP, __portfolioPreviewBusinessObjects.Value[i].gameObject);
                                break;
                        }
                    }
                }
            }
            _portfolioPreviewCard.Clean();
        }

        public Portfolio GetAnalysedPortfolio()
        {
            return _analysedPortfolio;
        }

        /// <summary>
        /// A colour hex that fails to parse on an EQUITY is logged and shown as magenta, so the
        /// missing colour is easy to spot in the preview.
        /// </summary>
        protected Color GetColorForEquityPageData(PredefinedSecurityPaginationObject p_equityPageData)
        {
            Color __colorResult;
            if (!ColorUtility.TryParseHtmlString(p_equityPageData.securityColorHex, out __colorResult))
            {
                if (p_equityPageData.securityType == Security.SecurityType.EQUITY.ToString())
                {
                    Debug.Log($"COULDN'T PARSE COLOR HEX FOR SECURITY: {p_equityPageData.cusip} - {p_equityPageData.symbol}");
                    __colorResult = Color.magenta;
                }
            }
            return __colorResult;
        }

        /// <summary>
        /// Raised by a connection loss while a preview request is pending. It unsubscribes first,
        /// so the popup and the "Not Available" state appear only once.
        /// </summary>
        protected virtual void HandleOnConnectionFailed()
        {
            ExternalDataManager.instance.onInternetConnectionLost -= HandleOnConnectionFailed;
            HandleNoConnectionCases(RequestErrorType.CONNECTION_TIMED_OUT, "", () => {
                HideHandheld(0);
                _numberSecuritiesText.text = "Not Available";
                EnableTimeOut(ANIMATION_DURATION);
            });
        }

        protected void EnableCloseButton()
        {
            _closeButton?.EnableInputCollider();
        }
        protected void DisableCloseButton()
        {
            _closeButton?.DisableInputCollider();
        }

        /// <summary>
        /// The portfolio is cleared first, so any callback still in flight returns early.
        /// Connection handlers are then removed and required requests aborted before the base
        /// cleanup runs.
        /// </summary>
        public override void Clean()
        {
            _analysedPortfolio = null;
            CleanConnectionEvents();
            CleanCacheRequests();
            base.Clean();
        }

        /// <summary>
        /// Also clears the two public callbacks, so owners must subscribe again after a clean.
        /// </summary>
        protected override void CleanEvents()
        {
            base.CleanEvents();
            onPressedShowContentsButton = null;
            onPressedPortfolioPreviewCard = null;
            _onPageRequestSucess = null;
            _onPageRequestFailed = null;
        }

        /// <summary>
        /// Cancels all three tween services, so no fade callback touches the card after cleanup.
        /// </summary>
        protected override void CleanTweensAndTimers()
        {
            _timeOutTweenService.CancelTween();
            _showHideInfoTweenService.CancelTween();
            _showPreviewContentsTweenService.CancelTween();
        }

        /// <summary>
        /// Empty hook for subclasses.
        /// </summary>
        protected virtual void CleanConnectionEvents()
        {
            
        }

        /// <summary>
        /// Removes both connection handlers and aborts required requests, the same abort
        /// CloseInfoCard performs.
        /// </summary>
        protected virtual void CleanCacheRequests()
        {
            ExternalDataManager.instance.onInternetConnectionSuccess -= HandleOnConnectionSuccess;
            ExternalDataManager.instance.onInternetConnectionLost -= HandleOnConnectionFailed;
            ConnectorManager.BeltatoAPI.Compete.AbortRequestProcess(RequestProcessType.REQUIRED, 2);
        }
    }
}
