/*
 * Runs the portfolio viewer on the competition front view: it builds the main card from the
 * server's competition entry data and lets the user move between portfolio levels. Activate first
 * hooks view events and stores user fields. When a tester has picked an earlier date, it first
 * recalculates portfolio recursion up to the current date. It then calls InitializeData, switches
 * to the front view, stacks the competition levels from the active portfolio up to the master, and
 * starts the START step. ChangePortfolioLevel is the level-switch entry point: it locks inputs,
 * works out a date period, requests pagination and applies the page through PageDataContext, then
 * either finishes at once or loads snapshot chart data behind a loading bar. Shared state
 * (_dictViews, _currentView, _currentStep, _genericCanvas, the timers and the tween service) is
 * released in Deactivate, which aborts pending competition requests.
 */
using Beltato.Backend.Connector;
using Beltato.UXAnimation;
using System;
using UnityEngine;
using Albeza;
using static Beltato.Backend.Connector.CompeteConnector;
using static Beltato.Card;
using static Beltato.UXTween.EaseFunctions;

namespace Beltato
{
    public partial class PortfolioViewerApplyStrategy : ApplyStrategy
    {
        /// <summary>
        /// Raised at the start of AttemptToChangePortfolioLevel, before inputs are locked and
        /// before any request is sent.
        /// </summary>
        public Action onStartChangePortfolioLevel;
        /// <summary>
        /// Raised once on each ending path of a level change: a failed pagination request, an
        /// already calculated page, or the snapshot request finishing or failing.
        /// </summary>
        public Action onFinishChangePortfolioLevel;

        private Action                      _onTapAnywhere;
        private Action<bool>                _onFinishDownloadDataForDate;
        /// <summary>
        /// Only cancelled here, in Deactivate, through a null-conditional call, so it may be null.
        /// </summary>
        private TimerNode                   _hintShowDelayNodule;
        /// <summary>
        /// Holds the two-frame wait that ends InitializeData. The old wait is cancelled before a
        /// new one starts and again in Deactivate, so a wait from an earlier activation cannot
        /// deliver card data later.
        /// </summary>
        private TimerNode                   _timerInitializeData;
        /// <summary>
        /// While true, CreateNewSubPortfolioLevel and CreateNewStrategyLevel return without doing
        /// anything. It starts false and this file never changes it.
        /// </summary>
        protected bool                      _isEarlierDate                      = false;
        private bool                        _isDownloadingDataForDate;
        /// <summary>
        /// Created once in AInitialize. Deactivate calls CancelTween on it without a null check, so
        /// AInitialize must run before any Deactivate.
        /// </summary>
        private Albeza.TweenService.ITweenService _changePortfolioLevelTweenService;

        public override void AInitialize()
        {
            // Each strategy instance gets its own tween service from the render frame-rate
            // locator's factory. It is created before the base initialization runs.
            _changePortfolioLevelTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            base.AInitialize();
            // Assigned after base.AInitialize, so this value replaces any strategy type the base
            // may have set.
            strategyType = StrategyType.PORTFOLIO_VIEWER;
        }

        public override void AUpdate()
        {
            // The base update runs first, then the current step, then the hint check. This order
            // holds every frame.
            base.AUpdate();

            // The null check lets updates run safely during activation, before a step has been
            // started.
            if (_currentStep != null)
            {
                _currentStep.AUpdate();
            }

            CheckHideHintsOnClick();
        }

        /// <summary>
        /// Activation runs asynchronously. Nothing here returns data; the outcome reaches the
        /// caller only through the view change or through onFinishStrategy(false) on failure.
        /// </summary>
        public override void Activate(System.Collections.Generic.Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);

            AlbezaDebug.Log(DebugTagType.PORTFOLIO_VIEWER, "PortfolioViewerApplyStrategy.Activate");

            // View events are hooked before any network request starts, so callbacks from those
            // requests already find listeners in place.
            ListenViewEvents();

            // _userID is filled from the user's email, which is also the identifier passed to the
            // competition requests below.
            _userID = BeltatoBackend.instance.UserManager.User.email;
            // Persists a flag with the value 1 in PlayerPrefs, marking that competition has been
            // initialized on this device.
            PlayerPrefs.SetInt("competeInitialized", 1);
            _userRegion = BeltatoBackend.instance.UserManager.User.region;

            // Kept as a delegate so both branches below can share it. In the tester branch it runs
            // only after the recursion calculation succeeds. Otherwise it runs at once.
            Action __callbackInitializeData = () =>
            {
                InitializeData((p_mainCardData, p_dictTimePeriods) =>
                {
                    // The cached previews are cleared before new caching starts for the user at
                    // the card's date, so previews from another date are not mixed in.
                    BeltatoBackend.instance.CompeteManager.ClearCachedCreatedPortfolioPreview();
                    BeltatoBackend.instance.CompeteManager.StartCacheCreatePortfolioPreview(BeltatoBackend.instance.UserManager.User.email, p_mainCardData.date);

                    var __listPortfolios = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
                    var __periodType = p_mainCardData.timePeriodVO.currentPeriod;

                    // Testers get the date-selection canvas refreshed with the loaded dates before
                    // the view changes.
                    if (CanvasSelectionDate.isEnabled && CanvasSelectionDate.instance.IsTester())
                    {
                        CanvasSelectionDate.instance.SetDates();
                        CanvasSelectionDate.instance.UpdateCanvasSelectionDate();
                    }

                    // The body of this callback runs once the front view is active. The card data
                    // and time periods are handed on to the view change.
                    ChangeView(View.ViewType.FRONT_VIEW, () =>
                    {
                        var __frontView = _dictViews[View.ViewType.FRONT_VIEW] as FrontView;
                        // Existing competition levels are cleared first so that the chain is
                        // rebuilt from scratch on each activation.
                        __frontView.ClearLevelInCompetition();

                        Portfolio __portfolio = __frontView.GetMainCard().GetActivePortfolioObject() as Portfolio;
                        // A STRATEGY_SUB active portfolio is added as a STRATEGY level; every
                        // other type is added unchanged. For example, an active free-form sub
                        // portfolio appears as STRATEGY, and an active MASTER appears as MASTER.
                        PortfolioType __portfolioType = (__portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB) ? PortfolioType.STRATEGY : __portfolio.GetPortfolioData().portfolioType;

                        // The active portfolio is added first with the flag true; each ancestor
                        // added by the loop below passes false.
                        AddLevelToCompetitionRightToLeft(__portfolio.GetPortfolioData().id, __portfolioType, __portfolio.GetPortfolioData().investmentStrategy, true);

                        // Walks up parentPortfolioID until it reaches the master, and the master
                        // is added as well. Trace: the active portfolio is a sub with a MASTER
                        // parent. The sub is added, the loop moves to the master, deactivates it
                        // and adds it, then stops. An active MASTER skips the loop entirely.
                        while (__portfolio.GetPortfolioData().portfolioType != PortfolioType.MASTER)
                        {
                            // The flag is computed from the child before moving to its parent.
                            // When it is true, that parent is neither deactivated nor added as a
                            // level.
                            bool __isPlaceholderPortfolio = __portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB && __portfolio.GetPortfolioData().showAsStrategyPortfolio;

                            __portfolio = __frontView.GetMainCard().GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, __portfolio.GetPortfolioData().parentPortfolioID) as Portfolio;

                            //Don't add the strategy portfolio placeholder for freeform portfolios.
                            if (!__isPlaceholderPortfolio)
                            {
                                // Ancestors shown as levels are deactivated and their colliders
                                // switched off, so only the active portfolio stays interactive on
                                // the card.
                                __portfolio.SetPortfolioState(Portfolio.PortfolioState.DEACTIVATED);
                                __portfolio.SetColliderEnabled(false);

                                AddLevelToCompetitionRightToLeft(__portfolio.GetPortfolioData().id, __portfolio.GetPortfolioData().portfolioType, __portfolio.GetPortfolioData().investmentStrategy, false);
                            }
                        }

                        // The first step starts only after the level chain is complete.
                        ChangeStep(StepType.START);
                    }, p_mainCardData, p_dictTimePeriods);
                },
                () =>
                {
                    // A failed competition entry ends the strategy with false, and no view change
                    // happens.
                    onFinishStrategy?.Invoke(false);
                });
            };

            // Only testers with the date canvas enabled take this path, and only when their chosen
            // latest date differs from the backend's current date. DateTime.MinValue is treated as
            // no date chosen.
            if (CanvasSelectionDate.isEnabled &&
                CanvasSelectionDate.instance.IsTester() &&
                CanvasSelectionDate.instance.GetLatestDate() != BeltatoBackend.instance.CurrentDate &&
                CanvasSelectionDate.instance.GetLatestDate() != DateTime.MinValue)
            {
                // The competition cache is cleared before the recalculation so that later reads do
                // not return results computed for the previous date range.
                BeltatoBackend.instance.CompeteManager.ClearCache();

                // Asks for pagination at the current date with daily frequency. The first
                // portfolio in the reply is the one whose recursion is recalculated.
                BeltatoBackend.instance.CompeteManager.GetPagination(
                    BeltatoBackend.instance.UserManager.User.email,
                    BeltatoBackend.instance.CurrentDate,
                    0,
                    0,
                    AnalysisFrequencyType.DAILY,
                    (p_pageRequestData) =>
                    {
                        // The loading bar starts at the tester's chosen date and is advanced by
                        // the progress callback below.
                        PersistentStaticCanvas.instance.loadingBar.ShowLoadingBar(LoadingBar.LoadingBarType.COMPETE_CALCULATE_RECURSION, 0, CanvasSelectionDate.instance.GetLatestDate());

                        // Recalculates from the chosen date to the current date. Success hides the
                        // bar and continues into InitializeData; failure hides the bar and ends
                        // the strategy with false.
                        BeltatoBackend.instance.CompeteManager.CalculatePortfolioRecursionFromDateToDate(
                            p_pageRequestData.listPortfolioPageData[0].portfolioID,
                            CanvasSelectionDate.instance.GetLatestDate(),
                            BeltatoBackend.instance.CurrentDate,
                            (p_calculateProggressPercentage, p_date) =>
                            {
                                PersistentStaticCanvas.instance.loadingBar.UpdateLoadingBar(p_calculateProggressPercentage, p_date);
                            },
                            () =>
                            {
                                PersistentStaticCanvas.instance.loadingBar.HideLoadingBar();
                                __callbackInitializeData.Invoke();
                            },
                            () =>
                            {
                                PersistentStaticCanvas.instance.loadingBar.HideLoadingBar();
                                onFinishStrategy?.Invoke(false);
                            });
                    },
                    () =>
                    {
                        // The pagination request itself failing ends the strategy without showing
                        // the loading bar.
                        onFinishStrategy?.Invoke(false);
                    });
            }
            else
            {
                // Normal path: the data is loaded straight away for the current date.
                __callbackInitializeData.Invoke();
            }
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // Every pending competition request is aborted before the step is finished and the
            // timers and tween are cancelled.
            ConnectorManager.BeltatoAPI.Compete.AbortAllRequests();

            // Null-conditional calls cover deactivation before a step, hint timer or init timer
            // exists. The tween call below has no such guard.
            _currentStep?.Finish();
            _hintShowDelayNodule?.Cancel();
            _changePortfolioLevelTweenService.CancelTween();
            _timerInitializeData?.Cancel();
        }

        /// <summary>
        /// Enters competition at the backend's current date and builds the main card's serialized
        /// data from the reply. It invokes p_callbackFinish two frames later with the card data and
        /// a dictionary holding only the TRADING period. On an unsuccessful reply it invokes
        /// p_callbackFailed instead.
        /// </summary>
        private void InitializeData(Action<CardSerializedData, System.Collections.Generic.Dictionary<TimePeriodType, TimePeriodVO>> p_callbackFinish, Action p_callbackFailed)
        {
            AlbezaDebug.Log(DebugTagType.PORTFOLIO_VIEWER, "PortfolioViewerApplyStrategy.InitializeData");

            var __latestDateValid = BeltatoBackend.instance.CurrentDate;

            BeltatoBackend.instance.CompeteManager.Enter(BeltatoBackend.instance.UserManager.User.email, __latestDateValid, 10, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    var __pageRequestData = p_args.CompeteEntranceData.pageRequestData;

                    // Starts from the first page entry, which requires the list to be non-empty,
                    // and then takes a MASTER entry if there is one. With more than one MASTER the
                    // last one wins. Only a MASTER match also sets the game's current frequency to
                    // DAILY and its current portfolio id.
                    PortfolioPaginationObject __portfolioData = __pageRequestData.listPortfolioPageData[0];
                    for (int i = 0; i < __pageRequestData.listPortfolioPageData.Count; i++)
                    {
                        if (__pageRequestData.listPortfolioPageData[i].portfolioType == PortfolioType.MASTER)
                        {
                            __portfolioData = __pageRequestData.listPortfolioPageData[i];
                            BeltatoBackend.instance.CurrentGame.Compete.currentAnalysisFrequencyType = AnalysisFrequencyType.DAILY;
                            BeltatoBackend.instance.CurrentGame.Compete.currentPortfolioID = __portfolioData.portfolioID;
                        }
                    }

                    // Builds the card. The first flag selects the ONE_YEAR time range instead of
                    // MAX; the second makes a free-form (STRATEGY_SUB) portfolio the active one
                    // when such a portfolio exists.
                    Action<bool, bool> __startInFreeformPortfolioDateIsTradingDay = (p_setPeriodToOneYear, p_startInFreeformPortfolio) =>
                    {
                        var __dictTimePeriods = new System.Collections.Generic.Dictionary<TimePeriodType, TimePeriodVO>();

                        // The template receives the daily and weekly trade dates. The first and
                        // last element of each list become the earliest and latest dates, so the
                        // lists must be in ascending order.
                        var __timePeriodTemplate = new TimePeriodVO();

                        var __tradeDates = p_args.CompeteEntranceData.tradeDates;

                        __timePeriodTemplate.InitializeTradeDatesForFrequency(AnalysisFrequencyType.DAILY, __tradeDates.listDailyDates);
                        __timePeriodTemplate.InitializeTradeDatesForFrequency(AnalysisFrequencyType.WEEKLY, __tradeDates.listWeeklyDates);
                        __timePeriodTemplate.SetEarliestAndLatestDates(__tradeDates.listDailyDates[0], __tradeDates.listDailyDates[__tradeDates.listDailyDates.Count - 1], AnalysisFrequencyType.DAILY);
                        __timePeriodTemplate.SetEarliestAndLatestDates(__tradeDates.listWeeklyDates[0], __tradeDates.listWeeklyDates[__tradeDates.listWeeklyDates.Count - 1], AnalysisFrequencyType.WEEKLY);

                        // The clone is the object that is modified and stored, so the template
                        // itself keeps no current period.
                        var __timePeriodData = __timePeriodTemplate.Clone() as TimePeriodVO;
                        var __startPageDate = __pageRequestData.startPeriodDate;
                        var __endPageDate = __pageRequestData.endPeriodDate;

                        // The TRADING period spans the page's period dates at daily frequency. The
                        // page window fields (dates per page, start and end dates, start and end
                        // steps) are copied as they are.
                        __timePeriodData.SetCurrentPeriod(__startPageDate, __endPageDate, TimePeriodType.TRADING, AnalysisFrequencyType.DAILY);
                        __timePeriodData.currentPeriod.currentPage.datesPerPage = __pageRequestData.datesPerPage;
                        __timePeriodData.currentPeriod.currentPage.startPageDate = __pageRequestData.startPageRangeDate;
                        __timePeriodData.currentPeriod.currentPage.endPageDate = __pageRequestData.endPageRangeDate;
                        __timePeriodData.currentPeriod.currentPage.startPageStep = __pageRequestData.startPageRangeStep;
                        __timePeriodData.currentPeriod.currentPage.endPageStep = __pageRequestData.endPageRangeStep;
                        __dictTimePeriods.Add(TimePeriodType.TRADING, __timePeriodData);

                        var __mainCardData = new CardSerializedData();
                        var __lastDateIndex = __tradeDates.listDailyDates.Count - 1;
                        // The card's date is the last daily trade date, and its index is reused
                        // below to compute the step whose scaling is checked.
                        var __lastDate = __tradeDates.listDailyDates[__lastDateIndex];
                        var __timePeriodVO = __dictTimePeriods[TimePeriodType.TRADING];
                        __mainCardData = new CardSerializedData();
                        __mainCardData.date = __lastDate;
                        __mainCardData.timePeriodVO = __timePeriodVO;
                        // The card's size starts at the size computed to fit the screen, and both
                        // fields hold the same value here.
                        __mainCardData.originalCardSize = __mainCardData.GetCalculatedScaleToFitScreen();
                        __mainCardData.cardSize = __mainCardData.originalCardSize;
                        __mainCardData.maxScaling = new Vector2(10f, 10f);
                        // These scaling defaults are replaced further down by
                        // GetMinMaxScalingToFitBOsForStep.
                        __mainCardData.minScaling = new Vector2(0f, -10f);
                        // The minimum bounds start above the maximum bounds (9999 against -9999),
                        // so any real axis value lies inside them from the first comparison.
                        __mainCardData.minXAxisValue = 9999f;
                        __mainCardData.maxXAxisValue = -9999f;
                        __mainCardData.minYAxisValue = 9999f;
                        __mainCardData.maxYAxisValue = -9999f;
                        __mainCardData.equityGraphicComplementState = EquityGraphicComplementType.NONE;
                        __mainCardData.currentForm = FormType.SPATIAL_TILE;
                        // Risk on X and return on Y is the only axis pair for which
                        // TryEnableLateralTriggerGestures allows lateral gestures.
                        __mainCardData.xAxisValueType = Card.AxisValueType.RISK;
                        __mainCardData.yAxisValueType = Card.AxisValueType.RETURN;

                        __mainCardData.listDataRequest = new System.Collections.Generic.List<DataRequestType>();
                        // Price data is the only data request registered for the card.
                        __mainCardData.listDataRequest.Add(DataRequestType.PRICE_DATA);

                        // Cash is added before the securities and portfolios.
                        __mainCardData.AddBusinessObject(BusinessObject.BusinessObjectType.CASH, DataContainerType.PAGE_DATA);

                        var __listSecurityPageData = p_args.CompeteEntranceData.listDefaultEquities;

                        for (int i = 0; i < __listSecurityPageData.Count; i++)
                        {
                            // Each default equity is added as a security under the MOMENTUM
                            // strategy. The page securities further down only update these
                            // entries.
                            __mainCardData.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.PAGE_DATA, __listSecurityPageData[i], StrategyType.MOMENTUM);
                        }

                        if (__pageRequestData.listPortfolioPageData != null)
                        {
                            for (int i = 0; i < __pageRequestData.listPortfolioPageData.Count; i++)
                            {
                                // Entries already on the card are skipped. A portfolio may already
                                // have been added earlier as the child of an entry with showAsSub,
                                // and a duplicate id is never added twice.
                                if (__mainCardData.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, __pageRequestData.listPortfolioPageData[i].portfolioID) == null)
                                {
                                    var __portfolio = __mainCardData.AddBusinessObject(BusinessObject.BusinessObjectType.PORTFOLIO, DataContainerType.PAGE_DATA, __pageRequestData.listPortfolioPageData[i]) as PortfolioSerializedData;
                                    // For an entry with showAsSub, each listed child is added if
                                    // it is missing and then flagged showAsStrategyPortfolio,
                                    // which is always true here. The parent itself is marked not
                                    // selected.
                                    if (__pageRequestData.listPortfolioPageData[i].showAsSub)
                                    {
                                        if (__pageRequestData.listPortfolioPageData[i].listChildPortfoliosPageData != null)
                                        {
                                            for (int j = 0; j < __pageRequestData.listPortfolioPageData[i].listChildPortfoliosPageData.Count; j++)
                                            {
                                                var __portfolioId = __pageRequestData.listPortfolioPageData[i].listChildPortfoliosPageData[j].portfolioID;
                                                var __portfolioChild = __mainCardData.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, __portfolioId) as PortfolioSerializedData;
                                                if (__portfolioChild == null)
                                                {
                                                    __portfolioChild = __mainCardData.AddBusinessObject(BusinessObject.BusinessObjectType.PORTFOLIO, DataContainerType.PAGE_DATA, __pageRequestData.listPortfolioPageData[i].listChildPortfoliosPageData[j]) as PortfolioSerializedData;
                                                }
                                                __portfolioChild.showAsStrategyPortfolio = __pageRequestData.listPortfolioPageData[i].showAsSub;
                                            }
                                        }
                                        __portfolio.isSelected = false;
                                    }
                                    // A free-form portfolio inherits the strategy-portfolio flag
                                    // from its parent's page entry when that parent has showAsSub.
                                    // A parent missing from the page list would make Find return
                                    // null.
                                    if (__portfolio.portfolioType == PortfolioType.STRATEGY_SUB)
                                    {
                                        var __masterPortfolio = __pageRequestData.listPortfolioPageData.Find(x => x.portfolioID == __portfolio.parentPortfolioID);
                                        if (__masterPortfolio.showAsSub)
                                        {
                                            __portfolio.showAsStrategyPortfolio = __masterPortfolio.showAsSub;
                                        }
                                    }
                                }
                            }
                        }

                        var __listPortfolios = __mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);

                        PortfolioSerializedData __initialStrategyPortfolio = null;
                        // The free-form start takes the first STRATEGY_SUB portfolio. Otherwise,
                        // or when none exists, the MASTER is used, and the card must contain one,
                        // since its id is read next.
                        if (p_startInFreeformPortfolio)
                        {
                            __initialStrategyPortfolio = __listPortfolios.Find(x => x.portfolioType == PortfolioType.STRATEGY_SUB);
                        }

                        if (__initialStrategyPortfolio == null)
                        {
                            __initialStrategyPortfolio = __listPortfolios.Find(x => x.portfolioType == PortfolioType.MASTER);
                        }
                        
                        // Only the chosen portfolio is made active and SELECTED at this point.
                        __mainCardData.activePortfolioID = __initialStrategyPortfolio.id;
                        __initialStrategyPortfolio.currentState = Portfolio.PortfolioState.SELECTED;

                        if (__pageRequestData.listCompositeIndexPageData != null)
                        {
                            for (int i = 0; i < __pageRequestData.listCompositeIndexPageData.Count; i++)
                            {
                                __mainCardData.AddBusinessObject(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, DataContainerType.PAGE_DATA, __pageRequestData.listCompositeIndexPageData[i]);
                            }
                        }

                        // Page securities are matched to the default equities by cusip. Matches
                        // are recalculated under the active portfolio's strategy and selected;
                        // page securities with no matching default equity are ignored.
                        if (__pageRequestData.listSecurityPageData != null)
                        {
                            for (int i = 0; i < __pageRequestData.listSecurityPageData.Count; i++)
                            {
                                var __predefinedSecurity = __mainCardData.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, __pageRequestData.listSecurityPageData[i].cusip) as PredefinedSecuritySerializedData;
                                if (__predefinedSecurity != null)
                                {
                                    __predefinedSecurity.RecalculateData(__mainCardData.timePeriodVO, __mainCardData.listDataRequest, DataContainerType.PAGE_DATA, __pageRequestData.listSecurityPageData[i], __initialStrategyPortfolio.investmentStrategy);
                                    __predefinedSecurity.isSelected = true;
                                }
                            }
                        }

                        // Converts the last daily index into a step within the current page.
                        // Example: last index 499, period startStep 480 and page startPageStep 10
                        // give step 9.
                        var __stepToVerify = __lastDateIndex - __mainCardData.timePeriodVO.currentPeriod.startStep - __mainCardData.timePeriodVO.currentPeriod.currentPage.startPageStep;
                        // Overwrites the 10/-10 scaling defaults with the bounds that fit the
                        // business objects at that step.
                        __mainCardData.GetMinMaxScalingToFitBOsForStep(__stepToVerify, out __mainCardData.minScaling, out __mainCardData.maxScaling);

                        CompetitionHUDManager.TimeRangeType __timeRangeToSet = p_setPeriodToOneYear ? CompetitionHUDManager.TimeRangeType.ONE_YEAR : CompetitionHUDManager.TimeRangeType.MAX;

                        var __frontView = _dictViews[View.ViewType.FRONT_VIEW] as FrontView;
                        var __dateToVerify = __mainCardData.date;
                        // The dropdown's smallest offered range depends on the distance from the
                        // card date to the period end.
                        CompetitionHUDManager.TimeRangeType __minorTimeRange = GetMinorTimeRangeForDate(__dateToVerify, __mainCardData.timePeriodVO.currentPeriod.endDate);
                        // Benchmarks are allowed only when the card date is on or after the active
                        // portfolio's creation and the period ends strictly after it. A portfolio
                        // created on the period's last day therefore gets false.
                        bool __withinAllowedHorizonForBenchmarks = (__mainCardData.date.Ticks >= __initialStrategyPortfolio.creationDate.Ticks) && (__mainCardData.timePeriodVO.currentPeriod.endDate.Ticks > __initialStrategyPortfolio.creationDate.Ticks);
                        __frontView.SetPeriodDropdownAvailableOptions(__minorTimeRange, __withinAllowedHorizonForBenchmarks);
                        __frontView.SetPeriodDropdownSelectedTimeRange(__timeRangeToSet);

                        // The dropdown is set immediately. Pagination and the callback are
                        // deferred by two frames, and any earlier pending wait is cancelled first
                        // so it cannot fire twice.
                        _timerInitializeData?.Cancel();
                        _timerInitializeData = Timer.WaitFrames(2, () =>
                        {
                            // The stored pagination uses 10 dates per page, the chosen time range
                            // and the page index that contains the card date.
                            BeltatoBackend.instance.CompeteManager.SetCurrentPagination(__pageRequestData, __mainCardData.activePortfolioID, 10, AnalysisFrequencyType.DAILY, __timeRangeToSet, __mainCardData.timePeriodVO.GetPageIndexForDate(__dateToVerify));
                            p_callbackFinish?.Invoke(__mainCardData, __dictTimePeriods);
                        });
                    };

                    // When the period ends on or before the chosen entry's inception, the view
                    // starts at a one-year range, and in a free-form portfolio if the page lists
                    // any. Otherwise the master is shown over the MAX range.
                    if (__pageRequestData.endPeriodDate.Ticks <= __portfolioData.inceptionDate.Ticks)
                    {
                        bool __containsPortfolioSub = false;
                        for (int i = 0; i < __pageRequestData.listPortfolioPageData.Count; i++)
                        {
                            if (__pageRequestData.listPortfolioPageData[i].portfolioType == PortfolioType.STRATEGY_SUB)
                            {
                                __containsPortfolioSub = true;
                            }
                        }

                        __startInFreeformPortfolioDateIsTradingDay.Invoke(true, __containsPortfolioSub);
                        return;
                    }
                    else
                    {
                        __startInFreeformPortfolioDateIsTradingDay.Invoke(false, false);
                        return;
                    }
                }
                else
                {
                    // An unsuccessful entry reply goes straight to the failure callback, and no
                    // card data is built.
                    p_callbackFailed?.Invoke();
                }
            });
        }

        private CompetitionHUDManager.TimeRangeType GetCompetitionTimeRangeType()
        {
            // Reads the current range from the front view, so the front view must be registered in
            // _dictViews.
            return (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).GetCompetitionTimeRangeType();
        }
        #region Gestures
        /// <summary>
        /// Lateral trigger gestures can only be on for a risk/return card. For any other axis pair
        /// the request is turned into a disable; passing false always disables.
        /// </summary>
        private void TryEnableLateralTriggerGestures(FrontView p_frontView, bool p_activate = true)
        {
            if (p_frontView.GetCardHorizontalAxisValueType() != Card.AxisValueType.RISK || p_frontView.GetCardVerticalAxisValueType() != Card.AxisValueType.RETURN)
            {
                p_activate = false;
            }

            p_frontView.EnableLateralTriggersGestures(p_activate);
        }
        #endregion
        #region State / Form / Context Buttons State
        private void TryShowGridViewButton(FrontView p_frontView)
        {
            var __selectedPortfolio = p_frontView.GetMainCard().GetCardData(true).GetActivePortfolioData();
            // The switch-form button is shown only for a free-form portfolio whose strategy is not
            // pairs trading, and it is hidden in every other case.
            if (__selectedPortfolio.portfolioType == PortfolioType.STRATEGY_SUB && __selectedPortfolio.investmentStrategy != StrategyType.PAIRS_TRADING)
            {
                _genericCanvas.ActivateSwitchFormButton(true);
            }
            else
            {
                _genericCanvas.ActivateSwitchFormButton(false);
            }
        }
        #endregion

        #region Sandbox transition
        private void AttemptToStartCircularTransitionToSandbox(FingerDownEvent p_fingerDownEvent, Action p_callbackFinish)
        {
            (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, p_callbackFinish);
        }
        #endregion

        #region Portfolio level navigation
        /// <summary>
        /// Level changes are only possible while the front view is current. Otherwise the failure
        /// callback runs at once and neither level event is raised.
        /// </summary>
        public void ChangePortfolioLevel(string p_portfolioId, Action p_callbackFinish, Action p_callbackFailed, bool p_isPortfolioCreation = false)
        {
            if (_currentView == View.ViewType.FRONT_VIEW)
            {
                AttemptToChangePortfolioLevel(_dictViews[_currentView] as FrontView, p_portfolioId, p_callbackFinish, p_callbackFailed, p_isPortfolioCreation);
            }
            else
            {
                p_callbackFailed?.Invoke();
            }
        }

        /// <summary>
        /// When the premium feature is enabled, the portfolio creation card opens. When it is not,
        /// the purchase popup opens only if the product has metadata, and nothing happens
        /// otherwise. An info card that is already open is closed first.
        /// </summary>
        public void CreateNewSubPortfolioLevel(StrategyType p_strategyType)
        {
            if (!_isEarlierDate)
            {
                FrontView __frontView = _dictViews[_currentView] as FrontView;
                CompeteFeatureProduct? __competeFeature = null;
                if (BeltatoBackend.instance.InAppPurchaseManager.IsPremiumFeatureEnabled(p_strategyType, out __competeFeature))
                {
                    Action<InfoCard.InfoCardType> __handleCloseCurrentInfoCard = null;
                    // The handler is declared null and then assigned so that it can unsubscribe
                    // itself. It therefore runs for a single close event only.
                    __handleCloseCurrentInfoCard = (p_infoCardType) =>
                    {
                        __frontView.onFinishedCloseInfoCard -= __handleCloseCurrentInfoCard;
                        __frontView.OpenCompetePortfolioCreationInfoCard(p_strategyType);
                    };

                    // With an info card open, the next step waits for the close event. With none
                    // open, it runs directly with NONE.
                    if (__frontView.GetCurrentInfoCardType() != InfoCard.InfoCardType.NONE)
                    {
                        __frontView.onFinishedCloseInfoCard += __handleCloseCurrentInfoCard;
                        __frontView.CloseInfoCard(false);
                    }
                    else
                    {
                        __handleCloseCurrentInfoCard?.Invoke(InfoCard.InfoCardType.NONE);
                    }
                }
                else
                {
                    if (BeltatoBackend.instance.InAppPurchaseManager.ProductHasMetadata(__competeFeature.Value.product))
                    {
                        Action<InfoCard.InfoCardType> __handleCloseCurrentInfoCard = null;
                        __handleCloseCurrentInfoCard = (p_infoCardType) =>
                        {
                            __frontView.onFinishedCloseInfoCard -= __handleCloseCurrentInfoCard;
                            __frontView.ShowCompetePurchaseStrategyPopup(p_strategyType, __competeFeature.Value);
                        };

                        if (__frontView.GetCurrentInfoCardType() != InfoCard.InfoCardType.NONE)
                        {
                            __frontView.onFinishedCloseInfoCard += __handleCloseCurrentInfoCard;
                            __frontView.CloseInfoCard(false);
                        }
                        else
                        {
                            __handleCloseCurrentInfoCard?.Invoke(InfoCard.InfoCardType.NONE);
                        }
                    }
                }
            }
        }

        public void CreateNewStrategyLevel()
        {
            if (!_isEarlierDate)
            {
                FrontView __frontView = _dictViews[_currentView] as FrontView;
                // The master portfolio is looked up before any info card is closed, and its info
                // card is then opened in the mode selected by true.
                var __masterPortfolio = __frontView.GetCardListBusinessObjectByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(x => x.GetPortfolioData().portfolioType == PortfolioType.MASTER);

                if (__frontView.GetCurrentInfoCardType() != InfoCard.InfoCardType.NONE)
                {
                    Action<InfoCard.InfoCardType> __handleCloseCurrentInfoCard = null;
                    __handleCloseCurrentInfoCard = (p_infoCardType) =>
                    {
                        __frontView.onFinishedCloseInfoCard -= __handleCloseCurrentInfoCard;
                        __frontView.OpenInfoCardForCompetePortfolio(__masterPortfolio, true);
                    };

                    __frontView.onFinishedCloseInfoCard += __handleCloseCurrentInfoCard;
                    __frontView.CloseInfoCard(false);
                }
                else
                {
                    __frontView.OpenInfoCardForCompetePortfolio(__masterPortfolio, true);
                }
            }

        }

        private void AttemptToChangePortfolioLevel(FrontView p_frontView, string p_portfolioOrUserID, Action p_callbackFinish, Action p_callbackFailed, bool p_isPortfolioCreation = false)
        {
            // An open info card starts closing without waiting for its close event, and the level
            // change goes on immediately.
            if (p_frontView.GetCurrentInfoCardType() != InfoCard.InfoCardType.NONE)
            {
                p_frontView.CloseInfoCard(false);
            }

            // All level-change inputs are disabled before any request. Every ending path below
            // re-enables the ones it needs.
            onStartChangePortfolioLevel?.Invoke();
            _genericCanvas.ActivateSwitchFormButton(false);
            _genericCanvas.EnableSwitchFormButtonInputs(false);
            p_frontView.EnableToggleButtonsInputs(false);
            TryEnableLateralTriggerGestures(p_frontView, false);
            var __mainCard = p_frontView.GetMainCard();
            // A true state unlocks card gestures and inputs; a false state locks them. For
            // portfolio creation the portfolio UI elements and grid display inputs are left
            // untouched.
            Action<bool> __enableInputsForAnimation = (p_state) =>
            {
                (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetMainCardGestureLocked(!p_state);
                (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetMainCardInputs(p_state);

                if (!p_isPortfolioCreation)
                {
                    (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetPortfolioUIElementsState(p_state);
                    _genericCanvas.EnableGridDisplayInputs(p_state);
                }
            };

            __enableInputsForAnimation(false);

            #region Main card processing
            Portfolio __mainCardSelectedPortfolio = null;

            // Passing the user's own userID means the master's level. Any other value is looked up
            // as a portfolio id, and the lookup may return null.
            if (p_portfolioOrUserID == BeltatoBackend.instance.UserManager.User.userID)
            {
                __mainCardSelectedPortfolio = __mainCard.GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(x => x.GetPortfolioData().portfolioType == PortfolioType.MASTER);
            }
            else
            {
                __mainCardSelectedPortfolio = __mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, p_portfolioOrUserID) as Portfolio;
            }

            // Three cases. If the card date and the period end are both on or before the
            // portfolio's creation, the period is the year ending at creation, starting at the
            // nearest trade date on or before one year earlier, with ONE_YEAR. Otherwise it runs
            // from creation to the current period end. With no portfolio, it is the year ending at
            // the card date.
            var __startPeriodDate = DateTime.MinValue;
            var __endPeriodDate = DateTime.MinValue;
            bool __setPeriodToOneYear = false;
            // Each page request asks for 10 dates.
            var __datesPerPage = 10;

            if (__mainCardSelectedPortfolio != null)
            {
                if ((__mainCard.GetCardDate().Ticks <= __mainCardSelectedPortfolio.GetPortfolioData().creationDate.Ticks) &&
                    (__mainCard.GetTimePeriodData().currentPeriod.endDate.Ticks <= __mainCardSelectedPortfolio.GetPortfolioData().creationDate.Ticks))
                {
                    __startPeriodDate = p_frontView.GetCardTimePeriodData().GetClosestTradeDateDescending(__mainCardSelectedPortfolio.GetPortfolioData().creationDate.AddYears(-1));
                    __endPeriodDate = __mainCardSelectedPortfolio.GetPortfolioData().creationDate;
                    __setPeriodToOneYear = true;
                }
                else
                {
                    __startPeriodDate = __mainCardSelectedPortfolio.GetPortfolioData().creationDate;
                    __endPeriodDate = p_frontView.GetCardTimePeriodData().currentPeriod.endDate;
                }
            }
            else
            {
                __startPeriodDate = p_frontView.GetCardTimePeriodData().GetClosestTradeDateDescending(__mainCard.GetCardDate().AddYears(-1));
                __endPeriodDate = __mainCard.GetCardDate();
                __setPeriodToOneYear = true;
            }
            #endregion

            (p_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);

            // On failure the playback button and loading bar are reset and the finish event is
            // raised. A portfolio creation gets the switch button shown and all inputs back.
            // Otherwise the portfolio UI and lateral gestures return, the switch button stays
            // hidden, and its inputs are re-enabled.
            Action __callbackRequestFailed = () =>
            {
                (p_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.IDLE);
                PersistentStaticCanvas.instance.loadingBar.HideLoadingBar(LoadingBar.LoadingBarType.PORTFOLIO_TO_GRID_CHANGE_LEVEL);
                onFinishChangePortfolioLevel?.Invoke();

                if (p_isPortfolioCreation)
                {
                    __enableInputsForAnimation(true);
                    _genericCanvas.ActivateSwitchFormButton(true);
                    _genericCanvas.EnableSwitchFormButtonInputs(true);
                    p_frontView.EnableToggleButtonsInputs(true);
                }
                else
                {
                    (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetPortfolioUIElementsState(true);
                    TryEnableLateralTriggerGestures(p_frontView, true);
                    _genericCanvas.ActivateSwitchFormButton(false);
                    _genericCanvas.EnableSwitchFormButtonInputs(true);
                    p_frontView.EnableToggleButtonsInputs(true);
                }

                p_callbackFailed?.Invoke();
            };

            // Runs after the page data has been applied to the card. It fixes which portfolio is
            // selected, seeds the snapshot cache for freshly created free-form portfolios, and
            // then either finishes or loads the chart data.
            Action<CompetePaginationObject> __callbackGetPaginationSuccess = (p_pageRequestData) =>
            {
                (p_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.IDLE);

                // Unless the user's own id (the master's level) was asked, the first free-form sub
                // portfolio with the FUTURE_BASIS_ARBITRAGE strategy is marked selected.
                if (p_portfolioOrUserID != BeltatoBackend.instance.UserManager.User.userID)
                {
                    foreach (var __childPortfolio in __mainCard.GetCardData().GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO))
                    {
                        if (__childPortfolio.investmentStrategy == StrategyType.FUTURE_BASIS_ARBITRAGE && __childPortfolio.portfolioType == PortfolioType.STRATEGY_SUB)
                        {
                            __childPortfolio.currentState = Portfolio.PortfolioState.SELECTED;
                            break;
                        } 
                    }
                }
                // Collects every free-form entry of the page. The list is empty, never null, when
                // the page has none.
                var freeformPortfolioPageList = p_pageRequestData.listPortfolioPageData.FindAll(p => p.portfolioType == PortfolioType.STRATEGY_SUB);
                // At the user's own id with a selected master, the first card child is selected
                // whose parent, creation date and state match a page free-form entry.
                if (p_portfolioOrUserID == BeltatoBackend.instance.UserManager.User.userID && __mainCardSelectedPortfolio != null && freeformPortfolioPageList != null && freeformPortfolioPageList.Count > 0)
                {
                    var masterPortfolio = p_pageRequestData.listPortfolioPageData.Find(p => p.portfolioType == PortfolioType.MASTER);
                    var masterPortfolioInList = __mainCard.GetCardData().GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(select => select.id == masterPortfolio.portfolioID);
                    if (masterPortfolioInList.isSelected)
                    {
                        foreach (var freeformPortfolioPage in freeformPortfolioPageList)
                        {
                            var __childPortfolio = __mainCard.GetCardData().GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(p => p.parentPortfolioID == masterPortfolio.portfolioID && p.creationDate == freeformPortfolioPage.inceptionDate && p.currentState == freeformPortfolioPage.portfolioState);
                            if (__childPortfolio != null)
                            {
                                __childPortfolio.currentState = Portfolio.PortfolioState.SELECTED;
                                break;
                            }
                        }
                    }

                }

                // Only children that exist on the card and were created at the period's end date,
                // or that have a single data date, get their creation snapshot cached.
                foreach (var portfolioPageData in freeformPortfolioPageList)
                {
                    var __childPortfolio = __mainCard.GetCardData().GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(p => p.id == portfolioPageData.portfolioID);

                    if (__childPortfolio != null && (__childPortfolio.creationDate == __mainCard.GetTimePeriodData().currentPeriod.endDate || portfolioPageData.dictDataPerDate.Count == 1))
                    {
                        DateTime __creationDate = __childPortfolio.creationDate;
                        // The card portfolio that matches the page's first entry. Its id keys the
                        // cache and its creation date starts the step range below.
                        var investmentStrategy = __mainCard.GetCardData().GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(p => p.id == p_pageRequestData.listPortfolioPageData[0].portfolioID);

                        var tradeDates = BeltatoBackend.instance.CompeteManager.competeTradeDates[AnalysisFrequencyType.DAILY];
                        // Trade dates on or before creation, newest first, so element 1 is the
                        // trade date before the latest one. Example: dates d5, d6 and d7 with
                        // creation d7 give d6. At least two such dates are needed.
                        var dateRange = tradeDates.FindAll(p => p <= __creationDate);
                        dateRange.Reverse();
                        __creationDate = dateRange[1];
                        var dates = BeltatoBackend.instance.CompeteManager.competeTradeDates[AnalysisFrequencyType.DAILY];
                        // The request's range value is computed from the index of the first
                        // entry's creation date and the index of the day before the child's
                        // creation, both in the daily list.
                        var competitionInCompletedTimeframeRange = MathUtil.GetAbsolutePeriodValue(dates.IndexOf(investmentStrategy.creationDate), dates.IndexOf(__creationDate));
                        var weeklyTradeDates = BeltatoBackend.instance.CompeteManager.competeTradeDates[AnalysisFrequencyType.WEEKLY];


                        #region Setto cache
                        // Seeds the creation snapshot cache with the child's current equity, keyed
                        // by the parent strategy's id at the step of the day before creation. The
                        // weekly entry below takes that day's index in the weekly trade-date list.
                        BeltatoBackend.instance.CompeteManager.SetPortfolioCreationSnapshotEquityCachedResult(investmentStrategy.id,
                                                                                                        AnalysisFrequencyType.DAILY,
                                                                                                        dates.IndexOf(__creationDate),
                                                                                                        __childPortfolio.GetEquity(),
                                                                                                        __childPortfolio.investmentStrategy);
                        BeltatoBackend.instance.CompeteManager.SetPortfolioCreationSnapshotEquityCachedResult(investmentStrategy.id,
                                                                                                        AnalysisFrequencyType.WEEKLY,
                                                                                                        weeklyTradeDates.IndexOf(__creationDate),
                                                                                                        __childPortfolio.GetEquity(),
                                                                                                        __childPortfolio.investmentStrategy);

                        // Only the equity callback does work. A daily result is stored at its
                        // start step and also at the weekly index of the day before creation; a
                        // weekly result is stored at its start step.
                        BeltatoBackend.instance.CompeteManager.CalculatePortfoliosEquityIndividual(new PaginationRequestData(new Vector2Int(dates.IndexOf(__creationDate), competitionInCompletedTimeframeRange), AnalysisFrequencyType.DAILY, investmentStrategy.id),
                                                                      (p_id) => { },
                                                                      (p_id, p_cashEquityData) => { },
                                                                      (p_id, p_frequency, p_stepRange, p_equity) =>
                                                                      {
                                                                          switch (p_frequency)
                                                                          {
                                                                              case AnalysisFrequencyType.DAILY:
                                                                                  BeltatoBackend.instance.CompeteManager.SetPortfolioCreationSnapshotEquityCachedResult(p_id,
                                                                                                                                                                      AnalysisFrequencyType.DAILY,
                                                                                                                                                                      p_stepRange.x,
                                                                                                                                                                      p_equity,
                                                                                                                                                                      investmentStrategy.investmentStrategy);
                                                                                  BeltatoBackend.instance.CompeteManager.SetPortfolioCreationSnapshotEquityCachedResult(p_id,
                                                                                                                                                                      AnalysisFrequencyType.WEEKLY,
                                                                                                                                                                      weeklyTradeDates.IndexOf(__creationDate),
                                                                                                                                                                      p_equity,
                                                                                                                                                                      investmentStrategy.investmentStrategy);
                                                                                  break;
                                                                              case AnalysisFrequencyType.WEEKLY:
                                                                                  BeltatoBackend.instance.CompeteManager.SetPortfolioCreationSnapshotEquityCachedResult(p_id,
                                                                                                                                                                                                AnalysisFrequencyType.WEEKLY,
                                                                                                                                                                                                p_stepRange.x,
                                                                                                                                                                                                p_equity,
                                                                                                                                                                                                investmentStrategy.investmentStrategy);
                                                                                  break;
                                                                          }
                                                                      },
                                                                      (p_id) => { },
                                                                      () => { },
                                                                      null);

                        #endregion
                    }
                }

                // A page that is already calculated needs no snapshot request. Running color
                // animations are ended, six color fades are started, inputs and gestures come
                // back, and both finish signals fire.
                if (p_pageRequestData.calculated)
                {
                    UXAnimation.UXAnimationController.instance[UXAnimation.AnimationInstanceType.PORTFOLIO_UI_CHANGE_LEVEL].EndAnimationsOfType(UXAnimation.AnimationDataType.COLOR, UXTween.EaseType.Linear);

                    UXAnimation.UXAnimationController.instance[UXAnimation.AnimationInstanceType.PORTFOLIO_UI_CHANGE_LEVEL].CreateColorAnimation(1f, 0f, 0.5f, 0.4066251f, UXTween.EaseType.EaseOutQuart, _genericCanvas.portfolioCreationExitImage, true, "5F0623", "FFFFFF19");
                    UXAnimation.UXAnimationController.instance[UXAnimation.AnimationInstanceType.PORTFOLIO_UI_CHANGE_LEVEL].CreateColorAnimation(1f, 0f, 0.5f, 0f, UXTween.EaseType.EaseOutQuart, _genericCanvas.portfolioCreationExitBackgroundImage, true, "57BB53", "2828283F");

                    UXAnimation.UXAnimationController.instance[UXAnimation.AnimationInstanceType.PORTFOLIO_UI_CHANGE_LEVEL].CreateColorAnimation(1f, 0f, 0.5f, 0.4066251f, UXTween.EaseType.EaseOutQuart, _genericCanvas.portfolioCreationConfirmImage, true, "5F0623", "FFFFFF14");
                    UXAnimation.UXAnimationController.instance[UXAnimation.AnimationInstanceType.PORTFOLIO_UI_CHANGE_LEVEL].CreateColorAnimation(1f, 0f, 0.5f, 0f, UXTween.EaseType.EaseOutQuart, _genericCanvas.portfolioCreationConfirmBackgroundImage, true, "57BB53", "2828283F");

                    UXAnimation.UXAnimationController.instance[UXAnimation.AnimationInstanceType.PORTFOLIO_UI_CHANGE_LEVEL].CreateColorAnimation(1f, 0f, 0.5f, 0.4066251f, UXTween.EaseType.EaseOutQuart, _genericCanvas.feedbackAnimatorReporting.levelDisplayArrowColorImage, true, "D0BE12", "FFCE5F19");
                    UXAnimation.UXAnimationController.instance[UXAnimation.AnimationInstanceType.PORTFOLIO_UI_CHANGE_LEVEL].CreateColorAnimation(1f, 0f, 0.5f, 0f, UXTween.EaseType.EaseOutQuart, _genericCanvas.portfolioCreationOuterGlow, true, "FFFFFFFF", "FFFFFF00");

                    __enableInputsForAnimation(true);
                    TryEnableLateralTriggerGestures(p_frontView, true);
                    onFinishChangePortfolioLevel?.Invoke();

                    p_callbackFinish?.Invoke();
                }
                else
                {
                    // The loading bar is sized by the number of portfolios on the page and
                    // advances once per result, except for the combined snapshot type.
                    PersistentStaticCanvas.instance.loadingBar.ShowLoadingBar(LoadingBar.LoadingBarType.PORTFOLIO_TO_GRID_CHANGE_LEVEL, p_pageRequestData.listPortfolioPageData.Count);

                    // The visible trade dates are the daily dates between the page's start and
                    // end, both inclusive.
                    var __avaliableSegments = BeltatoBackend.instance.CompeteManager.competeTradeDates[AnalysisFrequencyType.DAILY].FindAll(x => x >= p_pageRequestData.startPeriodDate && x <= p_pageRequestData.endPeriodDate);
                    BeltatoBackend.instance.CompeteManager.competeVisibleTradeDates = __avaliableSegments;
                    // The batch segments come from the card's frequency and the page's end step.
                    var __segmentsForBatchRequest = BeltatoBackend.instance.CompeteManager.GetFrequenceCompetitionRange(p_frontView.GetCardAnalysisFrequency(), p_frontView.GetCardTimePeriodData().currentPeriod.currentPage.endPageStep);

                    BeltatoBackend.instance.CompeteManager.GetPortfolioSnapshotForChartData((p_frontView.canvas as FrontViewCanvas).sandboxTooltipContentProvider.sandboxPlaybackBarGraphContentDrawer.dotContentDrawer.colorArray, p_pageRequestData.listPortfolioPageData, __segmentsForBatchRequest,
                        (p_id) => { },
                        (p_id, p_requestType, p_data) => {
                            if (p_requestType != CompetePortfolioRequestType.SNAPSHOT_EQUITY_AND_RISK_RETURN)
                            {
                                PersistentStaticCanvas.instance.loadingBar.UpdateLoadingBar();
                            }

                            // Flat risk/return results and combined results move the portfolio to
                            // its level on the card. Every type except flat data then writes chart
                            // data, and inception results get an empty chart.
                            if (p_requestType == CompetePortfolioRequestType.RISK_RETURN_FLAT_DATA || p_requestType == CompetePortfolioRequestType.SNAPSHOT_EQUITY_AND_RISK_RETURN)
                            {
                                p_frontView.ChangeCardPortfolioToLevel(p_id, _genericCanvas.portfolioCreationOuterGlow.color);
                            }

                            if (p_requestType != CompetePortfolioRequestType.RISK_RETURN_FLAT_DATA)
                            {
                                if (p_requestType == CompetePortfolioRequestType.INCEPTION_DATE)
                                {
                                    Debug.Log("CompetePortfolioRequestType.INCEPTION_DATE");

                                    WaitInceptionDateRequest(__segmentsForBatchRequest, 0, null, p_id);
                                }
                                else
                                {
                                    Debug.Log("PortfolioViewerApplyStrategy.AttemptToChangePortfolioLevel.GetPortfolioSnapshotForChartData");

                                    p_frontView.SetSnapshotChartDataForPortfolio(p_id, p_requestType, p_data);
                                }
                            }
                        },
                        () =>
                        {
                            // On completion, inputs and lateral gestures are restored. The failure
                            // path below restores inputs but leaves lateral gestures disabled.
                            PersistentStaticCanvas.instance.loadingBar.HideLoadingBar();
                            __enableInputsForAnimation(true);
                            TryEnableLateralTriggerGestures(p_frontView, true);

                            onFinishChangePortfolioLevel?.Invoke();
                        },
                        () =>
                        {
                            PersistentStaticCanvas.instance.loadingBar.HideLoadingBar();
                            __enableInputsForAnimation(true);
                            onFinishChangePortfolioLevel?.Invoke();
                        });
                }
            };

            // The page is first applied to the main card (PageDataContext); the success path above runs once
            // that transition has finished.
            var __changeLevelContext = new ChangePortfolioLevelContext { portfolioViewerApplyStrategy = this, p_frontView = p_frontView, p_portfolioOrUserID = p_portfolioOrUserID, p_isPortfolioCreation = p_isPortfolioCreation, __mainCard = __mainCard, __mainCardSelectedPortfolio = __mainCardSelectedPortfolio, __setPeriodToOneYear = __setPeriodToOneYear, __callbackRequestFailed = __callbackRequestFailed };
            // Each pagination reply rebinds the context's success callback to that reply's data
            // before applying it, so the success path always sees the page that was just applied.
            Action<CompetePaginationObject> __callbackApplyPageData = (p_pageData) =>
            {
                __changeLevelContext.callbackGetPaginationSuccess = () => __callbackGetPaginationSuccess(p_pageData);
                new PageDataContext { changeLevelContext = __changeLevelContext, p_pageData = p_pageData }.ApplyPortfolioPageData();
            };

            // The request starts at the page that contains the card's date, at the card's
            // frequency, for the period worked out above.
            BeltatoBackend.instance.CompeteManager.GetPagination(Beltato.Backend.Connector.RequestProcessType.USER_GET, CompeteConnector.TagType.COMPETE, p_portfolioOrUserID, __startPeriodDate, __endPeriodDate, __datesPerPage, __mainCard.GetTimePeriodData().GetPageIndexForDate(__mainCard.GetCardDate()), __mainCard.GetAnalysisFrequency(), __callbackApplyPageData, __callbackRequestFailed, false);
        }

        /// <summary>
        /// A portfolio that starts at its inception inside the range has no equity to chart yet:
        /// its chart starts empty at the step p_step of the range.
        /// </summary>
        private void WaitInceptionDateRequest(Vector2Int p_stepRange, int p_step, Action p_callbackFinish, string p_portfolioID)
        {
            (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetSnapshotChartDataForPortfolio(p_portfolioID, CompetePortfolioRequestType.INCEPTION_DATE, new System.Collections.Generic.List<float>());
            // The finish callback, when one is given, runs straight after the empty chart is set.
            // The caller in this class passes null.
            p_callbackFinish?.Invoke();
        }

        /// <summary>
        /// Casts the result of the non-generic overload to T. A result of another type throws
        /// InvalidCastException, and a null result passes through as null.
        /// </summary>
        private T CreateBusinessObjectCopy<T>(BusinessObject p_businessObject, Card p_card, bool p_removeFromCard = true) where T : BusinessObject
        {
            return (T)CreateBusinessObjectCopy(p_businessObject, p_card, p_removeFromCard);
        }
        #endregion
    }
}
