/*
 * Drives a results screen that compares the player's portfolio with a benchmark. SetAndUpdateData
 * caches the portfolio, composite index, benchmark and time-period data, fills the metric fields
 * and the alpha, beta and MRAP texts, and then picks a feedback message, icon and background tint.
 * The three ratio buttons flip a two-state highlight mode and replay the feedback step with a
 * fade-out, swap and fade-in transition. The info buttons open one of two pop-ups, whose close
 * handlers are bound only once the open animation ends. Show slides the bottom panel up and fades
 * the canvas in, using the canvas group and tween services prepared in AInitialize; Hide and
 * HideAutomatically reverse that.
 */
using Beltato.Optimization.Render;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// Inherits _canvasGroup and the lifecycle methods it overrides from CanvasScreen; all shown
    /// state changes happen on the main thread through button callbacks and tween callbacks.
    /// </summary>
    public class GraphViewCanvas : CanvasScreen
    {
        /// <summary>
        /// Which comparison the feedback area shows; the ratio buttons toggle between the two
        /// values and SetAndUpdateData resets it to RETURN_AND_RATIO.
        /// </summary>
        public enum GraphViewHighlightState
        {
            /// <summary>
            /// Compares cumulative return and Sharpe ratio with the benchmark and highlights those
            /// two fields.
            /// </summary>
            RETURN_AND_RATIO,
            /// <summary>
            /// Grades the regression slope (beta) and tints the beta background, while the two
            /// return fields lose their highlight.
            /// </summary>
            ALPHA_AND_BETA,
        }

        /// <summary>
        /// Raised when either info pop-up opens: the two-column pop-up raises it right after its
        /// fade-in starts, the single-text pop-up just before.
        /// </summary>
        public Action onOpenInfoWindow;
        /// <summary>
        /// Raised when a pop-up closes: at the end of the fade-out for the two-column pop-up, but
        /// at the start of the fade-out for the single-text one.
        /// </summary>
        public Action onCloseInfoWindow;

        /// <summary>
        /// Anchored Y of the bottom panel when hidden; Show, Hide and HideAutomatically all use it
        /// as the low end of the slide.
        /// </summary>
        private const float InitialBottomPanelPositionY = -380f;
        /// <summary>
        /// Anchored Y when fully shown; a tween progress of 1 maps here and 0 maps to the hidden
        /// position.
        /// </summary>
        private const float FinalBottomPanelPositionY = 64f;
        /// <summary>
        /// Full length of a highlight change, split into equal fade-out and fade-in halves; the
        /// field highlight animations get the whole value.
        /// </summary>
        private const float HighlightTransitionDuration = 0.5f;
        /// <summary>
        /// Length of the animated Hide; Show instead takes its duration from its arguments.
        /// </summary>
        private const float HideDuration = 0.5f;

        /// <summary>
        /// All three buttons are bound to the same toggle, so none of them is tied to alpha, beta
        /// or MRAP on its own.
        /// </summary>
        [Header("Portfolio Ratio Buttons")]
        [SerializeField]
        private Button _alphaButton = null;
        [SerializeField]
        private Button _betaButton = null;
        [SerializeField]
        private Button _MRAPButton = null;

        [Header("Bottom Pannel")]
        [SerializeField]
        private RectTransform _bottomPanel = null;

        /// <summary>
        /// _boldFeedbackText carries the verdict message, and the three texts below receive the
        /// regression results from UpdateFields.
        /// </summary>
        [Header("Feedback")]
        [SerializeField]
        private Text _boldFeedbackText = null;
        [SerializeField]
        private Text _alphaText = null;
        [SerializeField]
        private Text _betaText = null;
        [SerializeField]
        private Text _MRAPText = null;

        [Header("Fields")]
        [SerializeField]
        private GraphViewField _cumulativeReturnField = null;
        [SerializeField]
        private GraphViewField _gainField = null;
        [SerializeField]
        private GraphViewField _periodicReturnField = null;
        [SerializeField]
        private GraphViewField _riskField = null;
        [SerializeField]
        private GraphViewField _sharpeRatioField = null;

        [Header("PortfolioBenchmarkPopUp")]
        [SerializeField]
        private CanvasGroup _portfolioBenchmarkPopUpCanvasGroup = null;
        [SerializeField]
        private Image _portfolioBenchmarkpopUpBox = null;
        [SerializeField]
        private Text _portfolioInformationPopUpHeader = null;
        [SerializeField]
        private Text _portfolioInformationPopUpText = null;
        [SerializeField]
        private Text _benchmarkInformationPopUpHeader = null;
        [SerializeField]
        private Text _benchmarkInformationPopUpText = null;
        [SerializeField]
        private Button _portfolioBenchMarkclosePopUpButton = null;
        [SerializeField]
        private Button _backgroundPopUpImage = null;

        [Header("BeltaToPopUp")]
        [SerializeField]
        private CanvasGroup _beltaToPopUpCanvasGroup = null;
        [SerializeField]
        private Image _beltaToPopUpBox = null;
        [SerializeField]
        private Text _beltaToinformationPopUpHeader = null;
        [SerializeField]
        private Text _beltaToinformationPopUpText = null;
        [SerializeField]
        private Button _beltaToClosePopUpButton = null;
        [SerializeField]
        private Button _beltaToBackgroundPopUpImage = null;

        [Header("Debug")]
        [SerializeField]
        private bool _show = false;
        [SerializeField]
        private bool _hide = false;

        /// <summary>
        /// The icon's sprite, vertical flip and alpha carry the verdict; _betaBackgroundImage is
        /// tinted by the beta grade.
        /// </summary>
        [Header("Graphics")]
        [SerializeField]
        private Image _benchmarkResultsIcon = null;
        [SerializeField]
        private Sprite _neutralFaceImage = null;
        [SerializeField]
        private Sprite _likeImage = null;
        [SerializeField]
        private Image _betaBackgroundImage = null;

        [Header("InfoButtons")]
        [SerializeField]
        private Button _riskInfoButton = null;

        [SerializeField]
        private Button _alphaInfoButton = null;

        [SerializeField]
        private Button _betaInfoButton = null;

        [SerializeField]
        private Button _MRAPInfoButton = null;

        [SerializeField]
        private Button _cumulativeReturnInfoButton = null;

        [SerializeField]
        private Button _periodicReturnInfoButton = null;

        [SerializeField]
        private Button _sharpeRatioInfoButton = null;

        [SerializeField]
        private Button _gainInfoButton = null;

        /// <summary>
        /// Background tints as RGB in the 0 to 1 range; _originalColor is also the neutral tint
        /// used when no investments were made and in the return-and-ratio mode.
        /// </summary>
        private Color _greenColor = new Color(0.4117647f, 1f, 0.4117647f);
        private Color _redColor = new Color(1f, 0.3372549f, 0.3372549f);
        private Color _yellowColor = new Color(0.78039217f, 0.7607843f, 0.13333334f);
        private Color _originalColor = new Color(0.25490198f, 0.34901962f, 0.4509804f);
        /// <summary>
        /// Defaults to RETURN_AND_RATIO as the enum's first value and is reset to it on every data
        /// update.
        /// </summary>
        private GraphViewHighlightState _currentHighlightState;

        /// <summary>
        /// Cached by SetAndUpdateData and read by both UpdateFields and
        /// UpdateFeedbackTextAndGraphics, so neither may run before the first data update.
        /// </summary>
        private PortfolioSerializedData _portfolioData;
        private CompositeIndexSerializedData _compositeIndexData;
        private CompositeIndexVO _benchmarkData;
        private TimePeriodVO _timePeriod;
        private bool _hasLeveraged;
        private bool _hasInvested;
        /// <summary>
        /// Set from the first Show argument.
        /// </summary>
        private float _showDuration;
        /// <summary>
        /// Drives the panel slide and canvas fade; Hide cancels it first so a running Show tween
        /// stops writing positions.
        /// </summary>
        private ITweenService _alphaCanvasTweenService;
        /// <summary>
        /// Used for the two-stage highlight transition; the fade-in is started on this same service
        /// from inside the fade-out's completion callback.
        /// </summary>
        private ITweenService _highlightTransitionTweenService;

        #region CanvasScreen implementation
        /// <summary>
        /// Creates the two long-lived tween services, runs base initialization and caches the
        /// CanvasGroup that Show and Hide animate. The screen and both pop-ups start inactive until
        /// Show or a button opens them. p_args is not forwarded to the base call.
        /// </summary>
        public override void AInitialize(params object[] p_args)
        {
            _alphaCanvasTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _highlightTransitionTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            base.AInitialize();

            this._canvasGroup = GetComponent<CanvasGroup>();

            gameObject.SetActive(false);
            _portfolioBenchmarkPopUpCanvasGroup.gameObject.SetActive(false);
            _beltaToPopUpCanvasGroup.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rebinds every button, clearing its listeners before adding one so that calling this
        /// again replaces handlers instead of stacking them; RemoveAllListeners only drops
        /// listeners added from code.
        /// </summary>
        protected override void ListenEvents()
        {
            base.ListenEvents();

            // Shared toggle for all three ratio buttons: it flips between the two highlight states
            // and replays the feedback with animation, so two presses on any of them return to the
            // starting view.
            Action changeCurrentHighlightState = () =>
            {
                switch (_currentHighlightState)
                {
                    case GraphViewHighlightState.RETURN_AND_RATIO:
                        _currentHighlightState = GraphViewHighlightState.ALPHA_AND_BETA;
                        break;
                    case GraphViewHighlightState.ALPHA_AND_BETA:
                        _currentHighlightState = GraphViewHighlightState.RETURN_AND_RATIO;
                        break;
                    default:
                        break;
                }

                UpdateFeedbackTextAndGraphics(true);
            };

            _alphaButton.onClick.RemoveAllListeners();
            _alphaButton.onClick.AddListener(() => changeCurrentHighlightState());

            _betaButton.onClick.RemoveAllListeners();
            _betaButton.onClick.AddListener(() => changeCurrentHighlightState());

            _MRAPButton.onClick.RemoveAllListeners();
            _MRAPButton.onClick.AddListener(() => changeCurrentHighlightState());

            // The five metric info buttons open the two-column pop-up with a portfolio and a
            // benchmark explanation; the alpha, beta and MRAP buttons further down use the
            // single-text pop-up.
            _riskInfoButton.onClick.RemoveAllListeners();
            _riskInfoButton.onClick.AddListener(() =>
            {
                string portfolioTitle = "Portfolio Risk";
                string portfolioInfoText = "Volatility of the portfolio as expressed by the standard deviation of its periodic returns over the trading period.";
                string benchmarkTitle = "Benchmark Risk";
                string benchmarkInfoText = "Volatility of the benchmark as expressed by the standard deviation of its periodic returns over the trading period.";

                OpenPortfolioBenchmarkPopUp(portfolioTitle, portfolioInfoText,
                    benchmarkTitle, benchmarkInfoText);
            });

            _sharpeRatioInfoButton.onClick.RemoveAllListeners();
            _sharpeRatioInfoButton.onClick.AddListener(() =>
            {
                string portfolioTitle = "Portfolio Sharpe Ratio";
                string portfolioInfoText = "Additional periodic return above the risk-free rate divided by its risk. It is a measure of the risk-return tradeoff accounting for leverage and a high value relative to a benchmark or other portfolios is good.";
                string benchmarkTitle = "Benchmark Sharpe Ratio";
                string benchmarkInfoText = "Additional periodic return above the risk-free rate divided by its risk.";

                OpenPortfolioBenchmarkPopUp(portfolioTitle, portfolioInfoText,
                    benchmarkTitle, benchmarkInfoText);
            });


            _cumulativeReturnInfoButton.onClick.RemoveAllListeners();
            _cumulativeReturnInfoButton.onClick.AddListener(() =>
            {
                string portfolioTitle = "Portfolio Cumulative Return";
                string portfolioInfoText = "Actual percentage gain in value of the portfolio over the entire trading period.";
                string benchmarkTitle = "Benchmark Cumulative Return";
                string benchmarkInfoText = "Hypothetical total percentage gain in value of the portfolio if it was fully invested like the benchmark over the entire trading period.";

                OpenPortfolioBenchmarkPopUp(portfolioTitle, portfolioInfoText,
                    benchmarkTitle, benchmarkInfoText);
            });

            _periodicReturnInfoButton.onClick.RemoveAllListeners();
            _periodicReturnInfoButton.onClick.AddListener(() =>
            {
                string portfolioTitle = "Portfolio Periodic Return";
                string portfolioInfoText = "Actual percentage gain in value per day/week of the portfolio over the trading period.";
                string benchmarkTitle = "Benchmark Periodic Return";
                string benchmarkInfoText = "Hypothetical average percentage gain in value per day/week of the portfolio if it was fully invested like the benchmark over the entire trading period.";

                OpenPortfolioBenchmarkPopUp(portfolioTitle, portfolioInfoText,
                    benchmarkTitle, benchmarkInfoText);

            });

            _gainInfoButton.onClick.RemoveAllListeners();
            _gainInfoButton.onClick.AddListener(() =>
            {
                string portfolioTitle = "Porfolio Gain";
                string portfolioInfoText = "Total increase in value of the portfolio over the entire trading period.";
                string benchmarkTitle = "Benchmark Gain";
                string benchmarkInfoText = "Hypothetical increase in value of the portfolio if it was fully invested like the benchmark over the entire trading period.";

                OpenPortfolioBenchmarkPopUp(portfolioTitle, portfolioInfoText,
                    benchmarkTitle, benchmarkInfoText);
            });

            // Single-text pop-ups for the regression-derived figures shown in _alphaText,
            // _betaText and _MRAPText.
            _alphaInfoButton.onClick.RemoveAllListeners();
            _alphaInfoButton.onClick.AddListener(() =>
            {
                string title = "Alpha";
                string text = "The periodic return contributed to the portfolio through portfolio manager skill or strategy independent of the market. High alpha is good.";

                OpenBeltatoPopUp(title, text);
            });

            _betaInfoButton.onClick.RemoveAllListeners();
            _betaInfoButton.onClick.AddListener(() =>
            {
                string title = "Beta";
                string text = "The sensitivity of the portfolio period return to the benchmark periodic return. A value close to zero is desired. A value of 1 indicates you are shadowing the benchmark.";

                OpenBeltatoPopUp(title, text);
            });

            _MRAPInfoButton.onClick.RemoveAllListeners();
            _MRAPInfoButton.onClick.AddListener(() =>
            {
                string title = "MRAP";
                string text = "The Modigliani Risk Adjusted Performance gives the additional return of the portfolio above the benchmark adjusted for relative risk or sigma.";

                OpenBeltatoPopUp(title, text);
            });
        }

        /// <summary>
        /// Expects p_args[0] to be a boxed float duration and p_args[1] an EaseType; the explicit
        /// casts throw if other types or fewer arguments are passed. The panel snaps to the hidden
        /// Y with alpha 0, then one tween from 0 to 1 moves it and raises alpha together. For
        /// example, progress 0.5 gives Y = -380 + 444 × 0.5 = -158 and alpha 0.5.
        /// </summary>
        public override void Show(params object[] p_args)
        {
            gameObject.SetActive(true);

            // position is captured by the lambda and reused on each tick, keeping the panel's x as
            // it was when Show began.
            Vector2 position = new Vector2(_bottomPanel.anchoredPosition.x, InitialBottomPanelPositionY);
            _bottomPanel.anchoredPosition = position;
            _canvasGroup.alpha = 0f;
            _showDuration = (float)p_args[0];
            EaseType easeType = (EaseType)p_args[1];

            _alphaCanvasTweenService.StartNewTween(0f, 1f, _showDuration, easeType, (p_value) =>
            {
                position.y = Mathf.Lerp(InitialBottomPanelPositionY, FinalBottomPanelPositionY, p_value);
                _bottomPanel.anchoredPosition = position;
                _canvasGroup.alpha = p_value;
            });
        }

        /// <summary>
        /// Cancels any running show tween, then runs the same slide and fade mapping backwards with
        /// progress going from 1 to 0 rather than from the current alpha.
        /// </summary>
        public override void Hide(bool p_animated = true, Action p_callbackFinish = null)
        {
            _alphaCanvasTweenService.CancelTween();
            Vector2 position = new Vector2(_bottomPanel.anchoredPosition.x, InitialBottomPanelPositionY);
            Action<float> onProgress = p_value =>
            {
                position.y = Mathf.Lerp(InitialBottomPanelPositionY, FinalBottomPanelPositionY, p_value);
                _bottomPanel.anchoredPosition = position;
                _canvasGroup.alpha = p_value;
            };

            // The callback always fires after the object is deactivated: at the end of the tween
            // when animated, or immediately otherwise.
            if (p_animated)
            {
                _alphaCanvasTweenService.StartNewTween(1f, 0f, HideDuration, EaseType.CUBIC_OUT, onProgress, () =>
                {
                    gameObject.SetActive(false);
                    p_callbackFinish?.Invoke();
                });
            }
            else
            {
                // Progress 0 places the panel at the hidden Y with alpha 0, leaving it ready for
                // the next Show.
                onProgress(0f);
                gameObject.SetActive(false);
                p_callbackFinish?.Invoke();
            }
        }

        /// <summary>
        /// Snaps to the hidden state with no animation and no callback, and unlike Hide does not
        /// cancel _alphaCanvasTweenService.
        /// </summary>
        public void HideAutomatically()
        {
            gameObject.SetActive(false);
            _canvasGroup.alpha = 0f;
            Vector2 position = new Vector2(_bottomPanel.anchoredPosition.x, InitialBottomPanelPositionY);
            _bottomPanel.anchoredPosition = position;
        }

        #endregion

        /// <summary>
        /// Entry point for new results. It caches the arguments, resets to the return-and-ratio
        /// view, and fills the fields before choosing feedback, without animation. p_didInvestments
        /// false makes the feedback show the no-investment message; p_hasLeveraged only chooses
        /// between the two texts for a beta of 1 or more.
        /// </summary>
        public void SetAndUpdateData(bool p_didInvestments, bool p_hasLeveraged,
            PortfolioSerializedData p_portfolioData,
            CompositeIndexSerializedData p_compositeIndexData,
            CompositeIndexVO p_benchmarkData, TimePeriodVO p_timePeriodVO)
        {
            _currentHighlightState = GraphViewHighlightState.RETURN_AND_RATIO;
            _timePeriod = p_timePeriodVO;
            _portfolioData = p_portfolioData;
            _compositeIndexData = p_compositeIndexData;
            _benchmarkData = p_benchmarkData;
            _hasInvested = p_didInvestments;
            _hasLeveraged = p_hasLeveraged;

            UpdateFields();
            UpdateFeedbackTextAndGraphics(false);
        }

        /// <summary>
        /// Fills the five comparison fields and the alpha, beta and MRAP texts for the current
        /// period. Each portfolio list is read at zeroIndexedIndex, the step count from the
        /// period's start to its end. For example, startStep 3 and endStep 10 give index 7, so
        /// those lists must hold at least eight entries.
        /// </summary>
        private void UpdateFields()
        {
            int zeroIndexedIndex = Mathf.FloorToInt(_timePeriod.currentPeriod.endStep - _timePeriod.currentPeriod.startStep);
            string gainFormatAmount = "###,###,###,###";
            string percentageFormat = "0.00";

            // The benchmark entry is matched by an asOfDate equal to the period end date; if none
            // matches, cumulative return and risk fall back to 0 below, so the benchmark column
            // shows 0.00 for both.
            CompositeIndexVO.IndexRiskReturn benchmarkRiskReturn = _benchmarkData.listIndexRiskReturn.Find(x =>
                x.asOfDate == _timePeriod.currentPeriod.endDate);

            float cumulativeReturn = benchmarkRiskReturn == null ? 0 : benchmarkRiskReturn.cumulativeTotalReturn;
            float risk = benchmarkRiskReturn == null ? 0 : (float)benchmarkRiskReturn.riskByTotalReturn;

            // Hypothetical gain if the starting market value had followed the benchmark. For
            // example, a start of 10,000 with a benchmark cumulative return of 0.05 gives 10,000 ×
            // 1.05 − 10,000 = 500; with no benchmark match the gain is 0.
            float portfolioGain = _portfolioData.listMarketValue[0] * (1 + cumulativeReturn) - _portfolioData.listMarketValue[0];
            float sharpeRatio = _benchmarkData.getSharpeRatio(_timePeriod, _timePeriod.currentPeriod.endStep);

            // Percent-type values are multiplied by 100 before display, so a return of 0.0425
            // becomes 4.25 in the 0.00 format; gain and Sharpe ratio are passed unscaled.
            _gainField.SetValues(_portfolioData.listPeriodicTotalGains[zeroIndexedIndex], portfolioGain, gainFormatAmount, false);
            _cumulativeReturnField.SetValues(_portfolioData.listReturn[zeroIndexedIndex] * 100, cumulativeReturn * 100, percentageFormat, true);
            _periodicReturnField.SetValues(_portfolioData.listAveragePeriodicReturns[zeroIndexedIndex] * 100, _benchmarkData.getAveragePeriodicReturn(_timePeriod, _timePeriod.currentPeriod.endDate) * 100, percentageFormat, true);
            _riskField.SetValues(_portfolioData.listRisk[zeroIndexedIndex] * 100, risk * 100, percentageFormat, true);
            _sharpeRatioField.SetValues(_portfolioData.listSharpeRatio[zeroIndexedIndex], sharpeRatio, percentageFormat, false);

            // The regression inputs are new lists copied from the stored ones. A missing composite
            // index or period-return list passes null for the index side, and a null or NaN result
            // is handled below.
            List<float> portfolioReturns = new List<float>(_portfolioData.listPeriodReturn);
            List<float> compositeIndexReturns = null;

            if (_compositeIndexData != null && _compositeIndexData.listPeriodReturn != null)
            {
                compositeIndexReturns = new List<float>(_compositeIndexData.listPeriodReturn);
            }

            StatsCalculator.BestFit bestFit = DataManager.instance.getBestFitforReturn(portfolioReturns, compositeIndexReturns);

            // A null fit or a NaN intercept shows fixed zero texts instead of formatting the fit.
            if (bestFit == null || float.IsNaN(bestFit.intercept))
            {
                _alphaText.text = "0.00%";
                _betaText.text = "0.00";
                _MRAPText.text = "0%";
            }
            else
            {
                // The % custom format multiplies by 100, so an intercept of 0.0123 reads 1.23%;
                // the slope is shown unscaled. MRAP combines the portfolio Sharpe ratio at the
                // current index with the benchmark Sharpe ratio and risk, and the percent sign is
                // appended here.
                _alphaText.text = bestFit.intercept.ToString("0.00%");
                _betaText.text = bestFit.slope.ToString("0.00");
                _MRAPText.text = StatsCalculator.GetMRAPPercentageAsText(
                _portfolioData.listSharpeRatio[zeroIndexedIndex], sharpeRatio, risk) + "%";
            }
        }

        /// <summary>
        /// Chooses the feedback message, result icon, icon scale and beta background tint for the
        /// current highlight state. The change is applied at once, or, when p_animate is true, as a
        /// fade-out, swap and fade-in sequence. It recomputes the period index and benchmark lookup
        /// the same way UpdateFields does.
        /// </summary>
        private void UpdateFeedbackTextAndGraphics(bool p_animate)
        {
            int zeroIndexedIndex = Mathf.FloorToInt(_timePeriod.currentPeriod.endStep - _timePeriod.currentPeriod.startStep);
            CompositeIndexVO.IndexRiskReturn benchmarkRiskReturn = _benchmarkData.listIndexRiskReturn.Find(x =>
                x.asOfDate == _timePeriod.currentPeriod.endDate);

            Color targetColor = _greenColor;
            Sprite targetSprite = _likeImage;
            Vector3 targetScale = new Vector3(1, 1, 1);
            string targetText = "";

            // With no investments the early return skips both modes: field highlighting is left
            // unchanged, no tween starts, and the icon and text alpha stay as they were.
            if (!_hasInvested)
            {
                _betaBackgroundImage.color = _originalColor;
                _benchmarkResultsIcon.sprite = _neutralFaceImage;
                _benchmarkResultsIcon.transform.localScale = targetScale;
                _boldFeedbackText.text = "You did no investments.";

                return;
            }

            switch (_currentHighlightState)
            {
                case GraphViewHighlightState.RETURN_AND_RATIO:
                    float benchmarkCumulativeReturn = benchmarkRiskReturn != null ? benchmarkRiskReturn.cumulativeTotalReturn * 100 : 0;
                    float portfolioCumulativeReturn = (_portfolioData.listReturn[zeroIndexedIndex]) * 100;
                    float portfolioSharpeRatio = _portfolioData.listSharpeRatio[zeroIndexedIndex];
                    float benchmarkSharpeRatio = _benchmarkData.getSharpeRatio(_timePeriod, _timePeriod.currentPeriod.endStep);

                    // Four strict comparisons cover beating or trailing the benchmark on both
                    // measures. When either pair is exactly equal, none of them applies and the
                    // defaults remain: empty text, the like sprite and upright scale.
                    if (portfolioCumulativeReturn > benchmarkCumulativeReturn && portfolioSharpeRatio > benchmarkSharpeRatio)
                    {
                        targetText = "Congratulations, you beat the benchmark in both absolute and risk adjusted return.";
                        targetSprite = _likeImage;
                        targetScale = new Vector3(1, 1, 1);
                    }
                    else if (portfolioCumulativeReturn < benchmarkCumulativeReturn && portfolioSharpeRatio > benchmarkSharpeRatio)
                    {
                        targetText = "You underperformed the benchmark return, but congratulations for better risk adjusted return.";
                        targetSprite = _neutralFaceImage;
                        targetScale = new Vector3(1, 1, 1);
                    }
                    else if (portfolioCumulativeReturn > benchmarkCumulativeReturn && portfolioSharpeRatio < benchmarkSharpeRatio)
                    {
                        targetText = "You beat the benchmark return, but only by taking excess risk - you may not be so lucky every time.";
                        targetSprite = _likeImage;
                        targetScale = new Vector3(1, 1, 1);
                    }
                    else if (portfolioCumulativeReturn < benchmarkCumulativeReturn && portfolioSharpeRatio < benchmarkSharpeRatio)
                    {
                        targetText = "You delivered lower return while taking higher risk - better luck next time.";
                        targetSprite = _likeImage;
                        // A Y scale of -1 flips the like sprite vertically to show a poor result
                        // without a separate sprite.
                        targetScale = new Vector3(1, -1, 1);
                    }

                    // The first half fades the icon and bold text from their current alpha to 0
                    // while easing the background toward _originalColor. Its completion callback
                    // swaps text, sprite and scale while they are invisible, then the second half
                    // fades them back in.
                    if (p_animate)
                    {
                        float currentAlphaValue = _benchmarkResultsIcon.color.a;
                        _highlightTransitionTweenService.StartNewTween(
                            currentAlphaValue,
                            0f,
                            HighlightTransitionDuration / 2,
                            EaseType.CUBIC_IN,
                            p_alpha =>
                            {
                                _benchmarkResultsIcon.color = new Color(_benchmarkResultsIcon.color.r, _benchmarkResultsIcon.color.g, _benchmarkResultsIcon.color.b, p_alpha);
                                _boldFeedbackText.color = new Color(_boldFeedbackText.color.r, _boldFeedbackText.color.g, _boldFeedbackText.color.b, p_alpha);
                                // Each tick lerps from the background's current color, so the
                                // shift compounds over frames instead of following a straight
                                // path; at alpha 0.5 a tick covers a quarter of the remaining
                                // distance.
                                _betaBackgroundImage.color = Color.Lerp(_betaBackgroundImage.color, _originalColor, (1.0f - p_alpha) / 2);
                            },
                            () =>
                            {
                                // Captured after the fade-out so the fade-in blends from wherever
                                // the first half left the background to exactly _originalColor at
                                // alpha 1.
                                Color startBetaColor = _betaBackgroundImage.color;
                                _boldFeedbackText.text = targetText;
                                _benchmarkResultsIcon.sprite = targetSprite;
                                _benchmarkResultsIcon.transform.localScale = targetScale;
                                _highlightTransitionTweenService.StartNewTween(
                                    0f,
                                    1f,
                                    HighlightTransitionDuration / 2,
                                    EaseType.CUBIC_IN,
                                    p_alpha =>
                                    {
                                        _benchmarkResultsIcon.color = new Color(_benchmarkResultsIcon.color.r, _benchmarkResultsIcon.color.g, _benchmarkResultsIcon.color.b, p_alpha);
                                        _boldFeedbackText.color = new Color(_boldFeedbackText.color.r, _boldFeedbackText.color.g, _boldFeedbackText.color.b, p_alpha);
                                        _betaBackgroundImage.color = Color.Lerp(startBetaColor, _originalColor, p_alpha);
                                    });
                            });

                        // The field highlights start together with the fade-out and run for the
                        // full transition length.
                        _cumulativeReturnField.HighlightColors(HighlightTransitionDuration);
                        _sharpeRatioField.HighlightColors(HighlightTransitionDuration);
                    }
                    else
                    {
                        // Instant path reaching the same end state as the animation, with the
                        // field highlights applied at zero duration.
                        _betaBackgroundImage.color = _originalColor;
                        _boldFeedbackText.text = targetText;
                        _benchmarkResultsIcon.sprite = targetSprite;
                        _benchmarkResultsIcon.transform.localScale = targetScale;

                        _cumulativeReturnField.HighlightColors(0f);
                        _sharpeRatioField.HighlightColors(0f);
                    }
                    break;
                case GraphViewHighlightState.ALPHA_AND_BETA:
                    // Beta is the slope of the same regression used for _betaText; a null fit or
                    // NaN intercept grades as 0, the lowest band.
                    float beta = 0;
                    List<float> compositeIndexReturnList = null;
                    if (_compositeIndexData != null && _compositeIndexData.listPeriodReturn != null)
                        compositeIndexReturnList = new List<float>(_compositeIndexData.listPeriodReturn);
                    List<float> portfolioReturnList = new List<float>(_portfolioData.listPeriodReturn);
                    StatsCalculator.BestFit bestFit = DataManager.instance.getBestFitforReturn(portfolioReturnList, compositeIndexReturnList);

                    if (bestFit == null || float.IsNaN(bestFit.intercept))
                        beta = 0;
                    else
                        beta = bestFit.slope;

                    // Bands use the absolute slope, so negative betas grade like positive ones;
                    // for example, -0.5 has magnitude 0.5 and lands in the medium band. Below 0.66
                    // gives green with the like sprite, 0.66 up to 1 gives yellow with the neutral
                    // sprite, and 1 or more gives red with the flipped like sprite.
                    if (Mathf.Abs(beta) >= 0 && Mathf.Abs(beta) < 0.33f)
                    {
                        targetText = "Congratulations, your return has low market correlation - exceptional skill factor in your performance.";
                        targetColor = _greenColor;
                        targetSprite = _likeImage;
                        targetScale = new Vector3(1, 1, 1);
                    }
                    else if (Mathf.Abs(beta) >= 0.33f && Mathf.Abs(beta) < 0.66f)
                    {
                        targetText = "Nice job, your return has medium correlation with the market - decent skill factor in your performance.";
                        targetColor = _greenColor;
                        targetSprite = _likeImage;
                        targetScale = new Vector3(1, 1, 1);
                    }
                    else if (Mathf.Abs(beta) >= 0.66f && Mathf.Abs(beta) < 1)
                    {
                        targetText = "You are a closet index hugger - low skill factor in your performance.";
                        targetColor = _yellowColor;
                        targetSprite = _neutralFaceImage;
                        targetScale = new Vector3(1, 1, 1);
                    }
                    else if (Mathf.Abs(beta) >= 1)
                    {
                        // Leverage only changes the message; color, sprite and scale are the same
                        // in both branches.
                        if (_hasLeveraged)
                        {
                            targetText = "You took extra risk by leveraging too much.";
                            targetColor = _redColor;
                            targetSprite = _likeImage;
                            targetScale = new Vector3(1, -1, 1);

                        }
                        else if (!_hasLeveraged)
                        {
                            targetText = "Your investments were in predominantly high beta risky stocks.";
                            targetColor = _redColor;
                            targetSprite = _likeImage;
                            targetScale = new Vector3(1, -1, 1);
                        }

                    }

                    // Same two-stage transition as the return-and-ratio mode, except that the
                    // background moves toward the grade color instead of _originalColor and the
                    // two return fields lose their highlight.
                    if (p_animate)
                    {
                        // Captured here but overwritten in the fade-out's completion, so the
                        // fade-in starts from the color the fade-out reached.
                        Color startBetaColor = _betaBackgroundImage.color;
                        float currentAlphaValue = _benchmarkResultsIcon.color.a;

                        _highlightTransitionTweenService.StartNewTween(
                            currentAlphaValue,
                            0f,
                            HighlightTransitionDuration / 2,
                            EaseType.CUBIC_IN,
                            p_alpha =>
                            {
                                _benchmarkResultsIcon.color = new Color(_benchmarkResultsIcon.color.r, _benchmarkResultsIcon.color.g, _benchmarkResultsIcon.color.b, p_alpha);
                                _boldFeedbackText.color = new Color(_boldFeedbackText.color.r, _boldFeedbackText.color.g, _boldFeedbackText.color.b, p_alpha);
                                // Already eases toward the new grade color during the fade-out, so
                                // the tint change spans both halves.
                                _betaBackgroundImage.color = Color.Lerp(_betaBackgroundImage.color, targetColor, (1.0f - p_alpha) / 2);
                            },
                            () =>
                            {
                                startBetaColor = _betaBackgroundImage.color;
                                _benchmarkResultsIcon.sprite = targetSprite;
                                _benchmarkResultsIcon.transform.localScale = targetScale;
                                _boldFeedbackText.text = targetText;
                                _highlightTransitionTweenService.StartNewTween(
                                    0f,
                                    1f,
                                    HighlightTransitionDuration / 2,
                                    EaseType.CUBIC_IN,
                                    p_alpha =>
                                    {
                                        _benchmarkResultsIcon.color = new Color(_benchmarkResultsIcon.color.r, _benchmarkResultsIcon.color.g, _benchmarkResultsIcon.color.b, p_alpha);
                                        _boldFeedbackText.color = new Color(_boldFeedbackText.color.r, _boldFeedbackText.color.g, _boldFeedbackText.color.b, p_alpha);
                                        _betaBackgroundImage.color = Color.Lerp(startBetaColor, targetColor, p_alpha);
                                    });
                            });

                        _cumulativeReturnField.UnhilightColors(HighlightTransitionDuration);
                        _sharpeRatioField.UnhilightColors(HighlightTransitionDuration);
                    }
                    else
                    {
                        // Instant path sets the grade tint directly and removes the field
                        // highlights with zero duration.
                        _betaBackgroundImage.color = targetColor;
                        _benchmarkResultsIcon.sprite = targetSprite;
                        _benchmarkResultsIcon.transform.localScale = targetScale;
                        _boldFeedbackText.text = targetText;

                        _cumulativeReturnField.UnhilightColors(0f);
                        _sharpeRatioField.UnhilightColors(0f);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Fills both columns, shows the pop-up at alpha 0 and grows it in with a 0.5 CUBIC_OUT
        /// tween, keeping the box scale equal to alpha. Each open takes a fresh tween service from
        /// the factory. The close handlers are bound only in the completion callback, so the close
        /// button and background do nothing until the pop-up is fully open.
        /// </summary>
        private void OpenPortfolioBenchmarkPopUp(string p_portfolioTitle,
           string p_portfolioText, string p_benchmarkTittle, string p_benchmarkText)
        {
            _portfolioBenchmarkPopUpCanvasGroup.gameObject.SetActive(true);
            _portfolioBenchmarkPopUpCanvasGroup.alpha = 0;
            _portfolioInformationPopUpHeader.text = p_portfolioTitle;
            _portfolioInformationPopUpText.text = p_portfolioText;

            _benchmarkInformationPopUpHeader.text = p_benchmarkTittle;
            _benchmarkInformationPopUpText.text = p_benchmarkText;

            ITweenService tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            tweenService.StartNewTween(0f, 1f, 0.5f, EaseType.CUBIC_OUT,
                p_alpha =>
                {
                    _portfolioBenchmarkPopUpCanvasGroup.alpha = p_alpha;
                    _portfolioBenchmarkpopUpBox.transform.localScale = new Vector3(p_alpha, p_alpha, p_alpha);
                },
                () =>
                {
                    _portfolioBenchMarkclosePopUpButton.onClick.RemoveAllListeners();
                    _portfolioBenchMarkclosePopUpButton.onClick.AddListener(ClosePortfolioBenchmarkPopUp);

                    _backgroundPopUpImage.onClick.RemoveAllListeners();
                    _backgroundPopUpImage.onClick.AddListener(ClosePortfolioBenchmarkPopUp);

                });

            onOpenInfoWindow?.Invoke();
        }

        /// <summary>
        /// Clears the close handlers first so a second click during the fade-out cannot start
        /// another close. It then forces alpha to 1 and fades and shrinks the pop-up to 0; the
        /// object is deactivated and onCloseInfoWindow raised only when the tween completes.
        /// </summary>
        private void ClosePortfolioBenchmarkPopUp()
        {
            _portfolioBenchMarkclosePopUpButton.onClick.RemoveAllListeners();
            _backgroundPopUpImage.onClick.RemoveAllListeners();

            _portfolioBenchmarkPopUpCanvasGroup.alpha = 1;

            ITweenService tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            tweenService.StartNewTween(1f, 0f, 0.5f, EaseType.CUBIC_OUT,
                p_alpha =>
                {
                    _portfolioBenchmarkPopUpCanvasGroup.alpha = p_alpha;
                    _portfolioBenchmarkpopUpBox.transform.localScale = new Vector3(p_alpha, p_alpha, p_alpha);
                },
                () =>
                {
                    _portfolioBenchmarkPopUpCanvasGroup.gameObject.SetActive(false);
                    onCloseInfoWindow?.Invoke();
                });

        }

        /// <summary>
        /// Single-text counterpart of OpenPortfolioBenchmarkPopUp, with the same 0.5 grow-in and
        /// deferred close binding; here onOpenInfoWindow is raised before the tween starts.
        /// </summary>
        private void OpenBeltatoPopUp(string p_title, string p_text)
        {
            _beltaToPopUpCanvasGroup.gameObject.SetActive(true);
            _beltaToPopUpCanvasGroup.alpha = 0;
            _beltaToinformationPopUpHeader.text = p_title;
            _beltaToinformationPopUpText.text = p_text;

            ITweenService tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            onOpenInfoWindow?.Invoke();

            tweenService.StartNewTween(0f, 1f, 0.5f, EaseType.CUBIC_OUT,
                p_alpha =>
                {
                    _beltaToPopUpCanvasGroup.alpha = p_alpha;
                    _beltaToPopUpBox.transform.localScale = new Vector3(p_alpha, p_alpha, p_alpha);
                },
                () =>
                {
                    _beltaToClosePopUpButton.onClick.RemoveAllListeners();
                    _beltaToClosePopUpButton.onClick.AddListener(CloseBeltaToBenchmarkPopUp);

                    _beltaToBackgroundPopUpImage.onClick.RemoveAllListeners();
                    _beltaToBackgroundPopUpImage.onClick.AddListener(CloseBeltaToBenchmarkPopUp);

                });
        }

        /// <summary>
        /// Unbinds both close handlers, then fades and shrinks the pop-up from 1 to 0 and
        /// deactivates it at the end. onCloseInfoWindow is raised before the fade begins, so
        /// listeners learn of the close while the pop-up is still visible.
        /// </summary>
        private void CloseBeltaToBenchmarkPopUp()
        {
            _beltaToBackgroundPopUpImage.onClick.RemoveAllListeners();
            _beltaToClosePopUpButton.onClick.RemoveAllListeners();

            _beltaToPopUpCanvasGroup.alpha = 1;
            onCloseInfoWindow?.Invoke();

            ITweenService tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            tweenService.StartNewTween(1f, 0f, 0.5f, EaseType.CUBIC_OUT,
                p_alpha =>
                {
                    _beltaToPopUpCanvasGroup.alpha = p_alpha;
                    _beltaToPopUpBox.transform.localScale = new Vector3(p_alpha, p_alpha, p_alpha);
                },
                () =>
                {
                    _beltaToPopUpCanvasGroup.gameObject.SetActive(false);
                });
        }
    }
}
