/*
 * Sets up and runs the learn mode of the app. The abstract LearnStrategy marks itself as LEARN and
 * clears its per-session state on Activate. InitializeDataForExperienceSpace builds the analysis
 * and trading time periods, the main card data and the backend business objects (portfolio,
 * scenario securities, composite index) for an experience space, then hands them to a callback.
 * Nested step classes replace or extend the base Strategy steps, and CreateStep picks them by step
 * type. Some steps share state through the owning strategy: the gains list and the leverage flag
 * are filled during trading and front-view steps, then read by the time-perspective, graph and end
 * steps, which save the user's performance.
 */
using Albeza;
using System;
using System.Collections.Generic;
using System.Linq;
using Beltato.Backend.VO;
using static Beltato.BusinessObject;
using UnityEngine;
using Beltato.Backend;
using static Beltato.Strategy;

namespace Beltato
{
    /// <summary>
    /// Abstract base for learn-mode strategies. It owns the per-session state that its nested steps
    /// reach by casting their _strategy back to LearnStrategy.
    /// </summary>
    public abstract class LearnStrategy : Strategy
    {
        //* **************** ************** //
        //*           VARIABLES            * //
        //* **************** ************** //

        protected int _currentLevel;
        /// <summary>
        /// Set to true by StepFrontViewWaitForOpenPosition.CheckLeverageTrade when position usage
        /// exceeds cash plus realized gains. Nothing in this class sets it back to false except
        /// Activate, so one leveraged check marks the whole session. StepGraph passes it to the
        /// graph canvas.
        /// </summary>
        protected bool _hasLeveraged;
        //* Holds all securities that had transactions with gains
        protected List<string> _listOfSecuritiesWithTransactionsGains = new List<string>();

        //* **************** ************** //
        //*         PUBLIC METHODS         * //
        //* **************** ************** //
        public override void AInitialize()
        {
            // The base runs first, so the mode and multiplier assigned below override anything
            // base initialization put in those members.
            base.AInitialize();
            ModeType = ModeType.LEARN;
            _leverageMultiplier = -1f;
        }

        /// <summary>
        /// Each activation starts a fresh session. Without the Clear and the reset, gains and
        /// leverage from a previous run would carry into the graph of the next one.
        /// </summary>
        public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);
            _listOfSecuritiesWithTransactionsGains.Clear();
            _hasLeveraged = false;
            // Views are switched to VALUE_OBJECT containers, the same container type used for the
            // CASH object that InitializeMainCardData adds to the card.
            SetDataContainerTypeToViews(DataContainerType.VALUE_OBJECT);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // Removes any instruction hint still on screen when the strategy is left, such as
            // "ANALYSIS_END" shown by StepFrontViewWaitingEnterSandbox.
            HintManager.instance.HideCurrentInstructionHint();
        }

        //* **************** ************** //
        //*         PROTECTED METHODS      * //
        //* **************** ************** //
        protected void InitializeDataForExperienceSpace(string p_userRegion, ExperienceSpaceVO p_experienceSpace, PortfolioVO p_masterPortfolioVO, bool p_createNewPortfolio, Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish, ETFRenderMode p_etfMode = ETFRenderMode.GENERAL)
        {

            //* Prepare necessary data
            float frontViewAnalysisPlaybackStepDuration = (float)p_experienceSpace.analysisTimer / 1000;
            // Both timers are read in milliseconds and turned into seconds per playforward step.
            // The float cast comes before the division, so an analysisTimer of 750 gives 0.75 s,
            // not 0. The front view receives both durations before any card data exists.
            float frontViewTradingPlaybackStepDuration = (float)p_experienceSpace.tradingTimer / 1000;
            ((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).SetAnalysisPlayforwardStepDuration(frontViewAnalysisPlaybackStepDuration);
            ((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).SetTradingPlayforwardStepDuration(frontViewTradingPlaybackStepDuration);

            // Time periods are built first because InitializeMainCardData reads the ANALYSIS entry
            // of this dictionary for the card's date and period.
            Dictionary<TimePeriodType, TimePeriodVO> timePeriodsDictionary = InitializeTimePeriodsForExperienceSpace(p_userRegion, p_experienceSpace);

            CardSerializedData cardSerializedData = InitializeMainCardData(timePeriodsDictionary);

            // This call has side effects in the data layer: it may create a portfolio and
            // sub-portfolio, or clear an existing portfolio's gain and transaction tables.
            BackendBusinessObjectData backendBusinessObjectData = InitializeBackendBusinessObjectData(p_experienceSpace, p_masterPortfolioVO, p_createNewPortfolio, p_etfMode);

            // The callback is optional. If it is null, the data is built and the portfolio work
            // above still happens, but nothing receives the results.
            p_callbackFinish?.Invoke(cardSerializedData, timePeriodsDictionary, backendBusinessObjectData);

        }

        /// <summary>
        /// Builds a dictionary with exactly two entries, ANALYSIS and TRADING, for the single
        /// WEEKLY frequency. The default time period is fetched for LEARN with the experience
        /// space's scenario and level. Its earliest and latest dates are stretched from
        /// analysisStartDate to tradingEndDate, and then it is cloned once per period type.
        /// </summary>
        protected Dictionary<TimePeriodType, TimePeriodVO> InitializeTimePeriodsForExperienceSpace(string p_userRegion, ExperienceSpaceVO p_experienceSpace)
        {
            DateTime analysisAndTradingStartDate = p_experienceSpace.analysisStartDate;
            DateTime analysisAndTradingEndDate = p_experienceSpace.tradingEndDate;

            Dictionary<TimePeriodType, TimePeriodVO> timePeriodsDictionary = new Dictionary<TimePeriodType, TimePeriodVO>();

            List<AnalysisFrequencyType> listFrequenciesType = new List<AnalysisFrequencyType>();
            listFrequenciesType.Add(AnalysisFrequencyType.WEEKLY);

            TimePeriodVO defaultTimePeriod = DataManager.instance.GetDefaultTimePeriod(ModeType.LEARN, StrategyType.NONE, listFrequenciesType, p_userRegion, p_experienceSpace.scenario, p_experienceSpace.level);
            for (int i = 0; i < listFrequenciesType.Count; i++)
            {
                // Earliest and latest dates are set on the default before cloning, so both period
                // entries inherit the full analysis-to-trading span.
                defaultTimePeriod.SetEarliestAndLatestDates(analysisAndTradingStartDate, analysisAndTradingEndDate, listFrequenciesType[i]);
            }

            List<TimePeriodType> listTimePeriodTypes = new List<TimePeriodType>();
            listTimePeriodTypes.Add(TimePeriodType.ANALYSIS);
            listTimePeriodTypes.Add(TimePeriodType.TRADING);

            for (int i = 0; i < listTimePeriodTypes.Count; i++)
            {
                // Each period type starts from its own Clone of the default rather than writing
                // SetCurrentPeriod twice on the same object.
                TimePeriodVO currentTimePeriodVO = (TimePeriodVO)defaultTimePeriod.Clone();
                for (int j = 0; j < listFrequenciesType.Count; j++)
                {
                    DateTime startDate;
                    DateTime endDate;

                    switch (listTimePeriodTypes[i])
                    {
                        case TimePeriodType.ANALYSIS:
                            {
                                startDate = p_experienceSpace.analysisStartDate;
                                endDate = p_experienceSpace.analysisEndDate;
                                break;
                            }
                        // TRADING begins at analysisEndDate, not at tradingStartDate, so the two
                        // periods share that boundary date. For example, analysis 1 Jan–1 Jun and
                        // trading end 1 Dec give TRADING 1 Jun–1 Dec.
                        case TimePeriodType.TRADING:
                            {
                                startDate = p_experienceSpace.analysisEndDate;
                                endDate = p_experienceSpace.tradingEndDate;
                                break;
                            }
                        // Only ANALYSIS and TRADING are in the list. This branch gives startDate
                        // and endDate a value on every path, as definite assignment requires.
                        default:
                            {
                                startDate = new DateTime();
                                endDate = new DateTime();
                                break;
                            }
                    }

                    currentTimePeriodVO.SetCurrentPeriod(startDate, endDate, listTimePeriodTypes[i], listFrequenciesType[j]);
                }
                // Dictionary.Add throws on a duplicate key. The period type list holds two
                // distinct values, so each key is added once.
                timePeriodsDictionary.Add(listTimePeriodTypes[i], currentTimePeriodVO);
            }

            return timePeriodsDictionary;
        }

        /// <summary>
        /// Virtual, so derived learn strategies can reshape the main card. The card is dated at the
        /// ANALYSIS period's end and carries the ANALYSIS time period, so it opens where analysis
        /// stops.
        /// </summary>
        protected virtual CardSerializedData InitializeMainCardData(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
        {
            CardSerializedData cardSerializedData = new CardSerializedData();
            DateTime analysisEndDate = p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;
            TimePeriodVO timePeriodVO = p_dictTimePeriods[TimePeriodType.ANALYSIS];
            cardSerializedData = new CardSerializedData
            {
                date = analysisEndDate,
                timePeriodVO = timePeriodVO,
            };
            // The card's starting size is computed to fit the screen, and the working cardSize
            // begins equal to that original size.
            cardSerializedData.originalCardSize = cardSerializedData.GetCalculatedScaleToFitScreen();
            cardSerializedData.cardSize = cardSerializedData.originalCardSize;
            cardSerializedData.maxScaling = new Vector2(10, 10);
            cardSerializedData.minScaling = new Vector2(0, -10);
            cardSerializedData.minXAxisValue = 9999;
            cardSerializedData.maxXAxisValue = -9999;
            cardSerializedData.minYAxisValue = 9999;
            cardSerializedData.maxYAxisValue = -9999;
            cardSerializedData.equityGraphicComplementState = Card.EquityGraphicComplementType.NONE;
            cardSerializedData.currentForm = FormType.SPATIAL_TILE;
            // Risk on X and return on Y. StepFrontViewWaitForOpenPosition switches the card back
            // to these same axes before trading resumes.
            cardSerializedData.xAxisValueType = Card.AxisValueType.RISK;
            cardSerializedData.yAxisValueType = Card.AxisValueType.RETURN;


            // Only price data is requested for the card.
            List<DataRequestType> listDataRequestType = new List<DataRequestType>();
            listDataRequestType.Add(DataRequestType.PRICE_DATA);
            cardSerializedData.listDataRequest = listDataRequestType;

            // The card starts with a CASH business object held as a value object, matching the
            // VALUE_OBJECT container type set in Activate.
            cardSerializedData.AddBusinessObject(BusinessObjectType.CASH, DataContainerType.VALUE_OBJECT);
            return cardSerializedData;
        }

        /// <summary>
        /// AInitialize runs before anything is added. Objects go in this order: the strategy
        /// portfolio, every security returned for the scenario and ETF render mode, then the
        /// composite index.
        /// </summary>
        protected BackendBusinessObjectData InitializeBackendBusinessObjectData(ExperienceSpaceVO p_experienceSpace, PortfolioVO p_masterPortfolioVO, bool p_createNewPortfolio, ETFRenderMode p_etfMode)
        {
            BackendBusinessObjectData backendBusinessObjectData = new BackendBusinessObjectData();
            backendBusinessObjectData.AInitialize();

            PortfolioVO strategyPortfolioVO = InitializeStrategyPortfolioVO(p_experienceSpace, p_masterPortfolioVO, p_createNewPortfolio);
            backendBusinessObjectData.AddBusinessObjectVO(BusinessObjectType.PORTFOLIO, strategyPortfolioVO);
            List<SecurityVO> listSecurities;
            listSecurities = DataManager.instance.securityByScenario(p_experienceSpace, p_etfMode);

            for (int i = 0; i < listSecurities.Count; i++)
            {
                backendBusinessObjectData.AddBusinessObjectVO(BusinessObjectType.SECURITY, listSecurities[i]);
            }

            AddIndexToBackendBusinessObjectData(backendBusinessObjectData, p_experienceSpace.compositeIndex);

            return backendBusinessObjectData;
        }

        /// <summary>
        /// Find yields the first composite index whose code equals the given symbol.
        /// </summary>
        private CompositeIndexVO GetCompositeIndex(string p_compositeIndexSymbol)
        {
            return DataManager.instance.getCompositeIndexes().Find(x => x.code == p_compositeIndexSymbol);
        }

        private void AddIndexToBackendBusinessObjectData(BackendBusinessObjectData p_backendBusinessObjectData, string p_indexSymbol)
        {
            // The literal text "null", not a null reference, means the experience space names no
            // index. In that case the user's default index is used, converted with ToString.
            string indexSymbol = p_indexSymbol == "null" ? BeltatoBackend.instance.UserManager.GetDefaultIndex().ToString() :
                            p_indexSymbol;

            //* If index is already being used, skip
            if (!p_backendBusinessObjectData.CheckCompositeIndexInUse(indexSymbol))
            {
                // The lookup and add happen only when the symbol is not already in use, so the
                // same composite index is never added twice to this data.
                CompositeIndexVO compositeIndex = GetCompositeIndex(indexSymbol);

                p_backendBusinessObjectData.AddBusinessObjectVO(BusinessObjectType.COMPOSITE_INDEX, compositeIndex);
            }
        }

        /// <summary>
        /// Unless p_createNewPortfolio is set, the user's existing GAME portfolio for this scenario
        /// in LEARN mode is reused. Its gain and transaction tables are cleared so the level
        /// replays from an empty history. A new portfolio is created when none is found or when
        /// creation is forced. Either way, dates and cash are then taken from the experience space.
        /// </summary>
        private PortfolioVO InitializeStrategyPortfolioVO(ExperienceSpaceVO p_experienceSpace, PortfolioVO p_masterPortfolioVO, bool p_createNewPortfolio = false)
        {
            // The experience space's scenario number is used directly as the StrategyType for
            // lookup and for the new portfolio's investmentStrategy.
            StrategyType scenarioType = (StrategyType)p_experienceSpace.scenario;

            PortfolioVO strategyPortfolioVO = null;
            if (!p_createNewPortfolio)
            {
                strategyPortfolioVO = DataManager.instance.getPortfolio(BeltatoBackend.instance.UserManager.User.userID, scenarioType, PortfolioType.GAME, ModeType.LEARN);
            }

            //* Create new portfolio if none were found in DB
            if (strategyPortfolioVO == null)
            {
                strategyPortfolioVO = new PortfolioVO();
                strategyPortfolioVO.inceptionDate = BeltatoBackend.instance.CurrentDate;
                strategyPortfolioVO.investmentStrategy = scenarioType;
                strategyPortfolioVO.playMode = ModeType.LEARN;
                strategyPortfolioVO.portfolioType = PortfolioType.GAME;

                // With a master portfolio, the new portfolio belongs to the signed-in user and is
                // later linked under the master. Without one, it is a USD "Tutorial" portfolio
                // with userID "Tutorial" and no parent.
                if (p_masterPortfolioVO != null)
                {
                    strategyPortfolioVO.description = $"{BeltatoBackend.instance.UserManager.User.email} {GetNameForStrategyType(scenarioType + 1)} {GetNameForModeType(ModeType.LEARN)} Portfolio";
                    strategyPortfolioVO.userID = BeltatoBackend.instance.UserManager.User.userID;
                    strategyPortfolioVO.parentPortfolioID = p_masterPortfolioVO.portfolioID;
                }
                else
                {
                    strategyPortfolioVO.baseCurrency = CurrencyType.USD;
                    strategyPortfolioVO.localCurrency = strategyPortfolioVO.baseCurrency;
                    strategyPortfolioVO.description = "Tutorial Portfolio";
                    strategyPortfolioVO.userID = "Tutorial";
                }
                // The portfolio is stored before createSubPortfolio links it to the master
                // portfolio with the experience space's initial cash.
                DataManager.instance.createPortfolio(strategyPortfolioVO);

                if (p_masterPortfolioVO != null)
                {
                    DataManager.instance.createSubPortfolio(p_masterPortfolioVO.portfolioID, strategyPortfolioVO.portfolioID, p_experienceSpace.initialCash, 100f);
                }
            }
            else
            {
                DataManager.instance.clearGainTable(strategyPortfolioVO.portfolioID);
                DataManager.instance.clearTransactionTable(strategyPortfolioVO.portfolioID);
            }

            // These assignments run for both reused and new portfolios. A reused portfolio
            // therefore takes this experience space's dates, and its current cash is reset to
            // initialCash.
            strategyPortfolioVO.analysisStartDate = p_experienceSpace.analysisStartDate;
            strategyPortfolioVO.analysisEndDate = p_experienceSpace.analysisEndDate;
            strategyPortfolioVO.tradingStartDate = p_experienceSpace.tradingStartDate;
            strategyPortfolioVO.tradingEndDate = p_experienceSpace.tradingEndDate;
            strategyPortfolioVO.initialCash = p_experienceSpace.initialCash;
            strategyPortfolioVO.setCurrentCash(strategyPortfolioVO.initialCash);

            return strategyPortfolioVO;
        }

        /// <summary>
        /// Records the user's performance for a finished level and deletes the level's tax lots.
        /// When the ended level equals the scenario's level count, the portfolio is closed at the
        /// current date and deactivated. For example, with 3 levels, ending level 3 closes it and
        /// ending level 2 leaves it active.
        /// </summary>
        protected void SaveUserPortfolioPerformance(PortfolioSerializedData p_portfolioData, CompositeIndexSerializedData p_compositeIndexData, TimePeriodVO p_timePeriodVO, int p_endedLevel = 0)
        {
            UserPerformanceVO userPerformanceVO = CreateUserPerformanceData(p_portfolioData, p_compositeIndexData, p_endedLevel);

            BeltatoBackend.instance.UserManager.AddUserPerformance(userPerformanceVO, p_portfolioData.portfolioVO.listReturn);

            DataManager.instance.deleteTaxLotForLevel(p_portfolioData.portfolioVO);

            // The level count comes from the performance VO's scenario and the current user, so a
            // scenario with a different number of levels changes which level closes the portfolio.
            int numberOfLevels = DataManager.instance.getNumberOfLevels(userPerformanceVO.scenario, BeltatoBackend.instance.UserManager.User);
            if (p_endedLevel == numberOfLevels)
            {
                p_portfolioData.portfolioVO.closeDate = BeltatoBackend.instance.CurrentDate;
                DataManager.instance.deActivatePortfolio(p_portfolioData.portfolioVO);
            }
        }

        /// <summary>
        /// Inside this class, the unqualified step names resolve to the nested classes declared
        /// below, which hide the base Strategy classes of the same name. Step types not listed here
        /// are created by base.CreateStep.
        /// </summary>
        protected override StrategyStep CreateStep(StepType p_step)
        {
            StrategyStep strategyStep;
            switch (p_step)
            {
                case StepType.START:
                    {
                        strategyStep = new StepStart();
                        break;
                    }
                case StepType.FRONTVIEW_TRADING:
                    {
                        strategyStep = new StepFrontViewTrading();
                        break;
                    }
                case StepType.FRONTVIEW_TRADING_STOPPED:
                    {
                        strategyStep = new StepFrontViewTradingStopped();
                        break;
                    }
                case StepType.FRONTVIEW_FINISHED_TRADING:
                    {
                        strategyStep = new StepFrontViewFinishedTrading();
                        break;
                    }
                case StepType.FRONTVIEW_PLAYBACK:
                    {
                        strategyStep = new StepFrontViewPlayback();
                        break;
                    }
                case StepType.FRONTVIEW_PLAYBACK_STOPPED:
                    {
                        strategyStep = new StepFrontViewPlaybackStopped();
                        break;
                    }
                case StepType.SANDBOX_CREATE_GROUPS:
                    {
                        strategyStep = new StepSandboxCreateGroups();
                        break;
                    }
                case StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH:
                    {
                        strategyStep = new StepTimePerspectiveAutomaticallyGoToGraph();
                        break;
                    }
                case StepType.GRAPH:
                    {
                        strategyStep = new StepGraph();
                        break;
                    }
                case StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_FRONT:
                    {
                        strategyStep = new StepTimePerspectiveAutomaticallyGoToFront();
                        break;
                    }
                case StepType.END:
                    {
                        strategyStep = new StepEnd();
                        break;
                    }
                default:
                    {
                        strategyStep = base.CreateStep(p_step);
                        break;
                    }
            }
            return strategyStep;
        }

        //* **************** ************** //
        //*              STEPS             * //
        //* **************** ************** //
        protected class StepStart : Strategy.StepStart
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                // After the base start, the front view's toggle buttons are made visible.
                _frontView.SetToggleButtonsVisibility(true);
            }
        }

        protected class StepFrontViewTradingStopped : Strategy.StepFrontViewTradingStopped
        {
            /// <summary>
            /// Overrides without calling base. When the slider is released and the card's date
            /// equals the TRADING period's end date, the step moves to FRONTVIEW_FINISHED_TRADING.
            /// Any other date keeps this step.
            /// </summary>
            protected override void HandleOnPeriodSliderStopDragging(float p_percentage, TimePeriodType p_timePeriodType)
            {
                DateTime previousDate = _frontView.GetTimePeriodsDictionary()[TimePeriodType.TRADING].currentPeriod.endDate;
                if (_frontView.GetMainCard().GetCardDate() == previousDate)
                {
                    ChangeStep(StepType.FRONTVIEW_FINISHED_TRADING);
                }
            }
        }

        /// <summary>
        /// Runs after trading has ended. It loops a tutorial nudge: a hint circle appears, then the
        /// camera partly plays camera_time_in and rewinds, inviting a right swipe. A right swipe
        /// with no open positions moves to the time perspective and then the graph. It also records
        /// securities closed with gains into the strategy's list.
        /// </summary>
        protected class StepFrontViewFinishedTrading : Strategy.StepFrontViewFinishedTrading
        {
            /// <summary>
            /// Delays the start of each nudge cycle by 3 s. Replaced on every
            /// StartSwipeRightTutorialAnimation call.
            /// </summary>
            protected Albeza.TimerNode _timerNodule;
            /// <summary>
            /// Holds the 0.5 s gap between the hint and the camera tween, and the 4 s pause before
            /// a new cycle. Cancelled before each reuse, so only one such wait is pending.
            /// </summary>
            protected Albeza.TimerNode _swipeRightCooldownNodule;
            private Albeza.TweenService.ITweenService _swipeRightTweenService;

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                // Created before base.Start because Finish and CancelSwipeRightTutorialAnimation
                // call this service without a null check.
                _swipeRightTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

                base.Start(p_strategy, p_view, p_args);

                // Each handler subscribed here is removed in Finish. Adding one without its
                // matching removal would leave it firing after the step ends.
                _frontView.onCancelExitStrategy += HandleOnCancelExitStrategy;
                _frontView.onRightSwipeMainCard += HandleOnStrategyRightSwipeMainCard;
                _frontView.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
                _frontView.onPeriodSliderStartDragging += HandleOnPeriodSliderStartDragging;
                _frontView.onStrategyClosePositionWithGain += HandleOnClosedPositionWithGains;

                _frontView.onStartRightSwipeMainCard += HandleOnStrategyStartRightSwipeMainCard;
                _frontView.onRightSwipeCancelMainCard += HandleOnStrategyRightSwipeCancelMainCard;
            }
            public override void Finish()
            {
                // All pending timers, the tween and any rewind callback are stopped first, so no
                // queued nudge can restart after the step ends. The cancel below runs without
                // rewinding.
                _timerNodule?.Cancel();
                _swipeRightTweenService.CancelTween();
                CameraManager.instance.CancelCallbackFromRewind();
                
                CancelSwipeRightTutorialAnimation(false);
                _frontView.EnableLateralTriggersGestures(false);
                _frontView.onCancelExitStrategy -= HandleOnCancelExitStrategy;
                _frontView.onRightSwipeMainCard -= HandleOnStrategyRightSwipeMainCard;
                _frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
                _frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
                _frontView.onStrategyClosePositionWithGain -= HandleOnClosedPositionWithGains;
                _frontView.onStartRightSwipeMainCard -= HandleOnStrategyStartRightSwipeMainCard;
                _frontView.onRightSwipeCancelMainCard -= HandleOnStrategyRightSwipeCancelMainCard;

                HintManager.instance.HideTargetHint("CIRCLE_OUTLINE_1", HintManager.HintTransitionType.NONE);
                // Base Finish runs last, after this step's own subscriptions and hint are gone.
                base.Finish();
            }

            /// <summary>
            /// Each security ID is added once, so the list's Count is the number of distinct
            /// securities with gains. StepGraph treats a non-empty list as having sell positions.
            /// </summary>
            protected virtual void HandleOnClosedPositionWithGains(String p_uniqueID)
            {
                //* Save id of any security with transactions with gains
                if (!((LearnStrategy)this._strategy)._listOfSecuritiesWithTransactionsGains.Contains(p_uniqueID))
                {
                    ((LearnStrategy)this._strategy)._listOfSecuritiesWithTransactionsGains.Add(p_uniqueID);
                }
            }

            protected virtual void HandleOnPeriodSliderStartDragging(float p_stepPercentage, TimePeriodType p_timePeriodType)
            {
                // Dragging the slider stops the nudge loop and rewinds the camera.
                CancelSwipeRightTutorialAnimation(true);
            }

            /// <summary>
            /// Stops the nudge with a rewind, locks the slider and removes the hint before opening
            /// the info card. The flag passed to the card is true only while the main card holds at
            /// least one open position.
            /// </summary>
            protected override void HandleTapBusinessObjectWithTransactions(BusinessObject p_businessObject)
            {
                CancelSwipeRightTutorialAnimation(true);
                _frontView.EnablePeriodSliderBarInputs(false);
                HintManager.instance.HideTargetHint("CIRCLE_OUTLINE_1", HintManager.HintTransitionType.NONE);
                if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObjectType.POSITION).Count > 0)
                {
                    OpenInfoCardForBusinessObject(p_businessObject, true);
                }
                else
                {
                    OpenInfoCardForBusinessObject(p_businessObject, false);
                }
            }
            /// <summary>
            /// Left empty, so the base step's handling does not run here. Gains are tracked by
            /// HandleOnClosedPositionWithGains, which Start subscribes to
            /// onStrategyClosePositionWithGain.
            /// </summary>
            protected override void HandleOnStrategyClosePositionWithGain(String p_uniqueID)
            {

            }

            /// <summary>
            /// Once the info card closes with no open positions, the slider stays locked, lateral
            /// swipe gestures turn on and the nudge loop restarts. With positions open, the slider
            /// is unlocked so trading can continue.
            /// </summary>
            protected override void HandleCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
            {
                base.HandleCloseInfoCard(p_infoCardType);
                if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObjectType.POSITION).Count == 0)
                {
                    _frontView.EnablePeriodSliderBarInputs(false);
                    _frontView.EnableLateralTriggersGestures(true);
                    StartSwipeRightTutorialAnimation();
                }
                else
                {
                    _frontView.EnablePeriodSliderBarInputs(true);
                }
            }

            /// <summary>
            /// Ignored while positions are open. Otherwise the nudge is stopped with a rewind, and
            /// the callback waits 4 s before a new cycle starts.
            /// </summary>
            protected void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_event)
            {
                if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObjectType.POSITION).Count > 0)
                {
                    return;
                }
                CancelSwipeRightTutorialAnimation(true, delegate
                {
                    _swipeRightCooldownNodule?.Cancel();
                    _swipeRightCooldownNodule = Timer.WaitSeconds(4f, StartSwipeRightTutorialAnimation);
                });
            }

            /// <summary>
            /// With open positions, the camera_time_in animation is rewound instead, undoing the
            /// swipe's camera progress.
            /// </summary>
            protected void HandleOnStrategyRightSwipeMainCard()
            {
                //* If we have no open positions, then allow transition to Time Perspective
                if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObjectType.POSITION).Count == 0)
                {
                    ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () => ChangeStep(StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH), TimePerspectiveViewRules.CardSelectionRules.SELECT_AS, TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
                }
                else
                {
                    _frontView.RewindCameraAnimation(CameraAnimations.camera_time_in);
                }
            }


            /// <summary>
            /// The user has begun swiping. The pending rewind callback and the nudge are cancelled
            /// without rewinding, so the camera follows the finger. The hint is hidden.
            /// </summary>
            protected void HandleOnStrategyStartRightSwipeMainCard()
            {
                CameraManager.instance.CancelCallbackFromRewind();
                CancelSwipeRightTutorialAnimation(false);
                HintManager.instance.HideTargetHint("CIRCLE_OUTLINE_1", HintManager.HintTransitionType.NONE);
            }

            /// <summary>
            /// The nudge is first stopped without rewinding. When there are no open positions, a
            /// second cancel rewinds the camera and then calls StartSwipeRightTutorialAnimation,
            /// which waits its own 3 s before showing the hint.
            /// </summary>
            protected void HandleOnStrategyRightSwipeCancelMainCard()
            {
                CameraManager.instance.CancelCallbackFromRewind();
                CancelSwipeRightTutorialAnimation(false);
                if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObjectType.POSITION).Count == 0)
                {
                    CancelSwipeRightTutorialAnimation(true, StartSwipeRightTutorialAnimation);
                }
            }

            protected void HandleOnCancelExitStrategy()
            {
                // Leaving the exit prompt without exiting resumes the nudge loop.
                StartSwipeRightTutorialAnimation();
            }

            /// <summary>
            /// One nudge cycle. After 3 s, the circle hint appears unless it is already showing.
            /// After 0.5 s more, the hint hides and a tween runs from 0 to 1. Each value is mapped
            /// through swipeRightToTimeViewAnimationCurve onto camera_time_in. When the tween
            /// completes, the camera rewinds and 4 s later the cycle starts again, until
            /// CancelSwipeRightTutorialAnimation stops it.
            /// </summary>
            protected void StartSwipeRightTutorialAnimation()
            {
                Action timerCallback = delegate ()
                {
                    if (!HintManager.instance.ContainsHint("CIRCLE_OUTLINE_1"))
                    {
                        var tutorialHintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW);
                        tutorialHintOptions.loopAnimation = false;
                        // The hint sits 3.5% across and halfway down the screen, with radius 120.
                        // On a 1920×1080 screen its centre is (67.2, 540).
                        HintManager.instance.ShowNewCircleOutlineHintAtScreenPosition("CIRCLE_OUTLINE_1", 120f, new Vector2(CameraManager.instance.screenWidth * 0.035f, CameraManager.instance.screenHeight * 0.5f), tutorialHintOptions);
                    }

                    _swipeRightCooldownNodule?.Cancel();
                    _swipeRightCooldownNodule = Timer.WaitSeconds(0.5f, delegate
                    {
                        HintManager.instance.HideTargetHint("CIRCLE_OUTLINE_1", HintManager.HintTransitionType.NONE);
                        _swipeRightTweenService.StartNewTween(0, 1, 1, EaseType.LINEAR, delegate (float p_value)
                        {
                            float animationProgress = _frontView.swipeRightToTimeViewAnimationCurve.Evaluate(p_value);
                            _frontView.SetAnimationProgress(CameraAnimations.camera_time_in, animationProgress);
                        }, delegate
                        {
                            Action finishAnimationCallback = delegate
                            {
                                _swipeRightCooldownNodule?.Cancel();
                                _swipeRightCooldownNodule = Timer.WaitSeconds(4f, StartSwipeRightTutorialAnimation);
                            };
                            _frontView.RewindCameraAnimation(CameraAnimations.camera_time_in, finishAnimationCallback);
                        });
                    });
                };
                // The previous start timer is cancelled first, so repeated calls never queue two
                // cycles.
                _timerNodule?.Cancel();
                _timerNodule = Timer.WaitSeconds(3f, timerCallback);
            }

            /// <summary>
            /// Stops the tween and both timers. With p_rewindAnimation, the camera is rewound and
            /// p_callbackFinish is handed to the rewind. Without it, the callback runs immediately,
            /// and a null callback is skipped.
            /// </summary>
            protected void CancelSwipeRightTutorialAnimation(bool p_rewindAnimation, Action p_callbackFinish = null)
            {
                _swipeRightTweenService.CancelTween();
                _swipeRightCooldownNodule?.Cancel();
                _timerNodule?.Cancel();
                if (p_rewindAnimation)
                {
                    _frontView.RewindCameraAnimation(CameraAnimations.camera_time_in, p_callbackFinish);
                }
                else if (p_callbackFinish != null)
                {
                    p_callbackFinish();
                }
            }

        }

        protected class StepFrontViewPlayback : Strategy.StepFrontViewPlayback
        {
            /// <summary>
            /// After the base handling, the slider is unlocked again. If the card sits on the
            /// ANALYSIS period's end date, playforward stops and the step then becomes
            /// FRONTVIEW_WAITING_ENTER_SANDBOX. Otherwise playforward is attempted again.
            /// </summary>
            protected override void HandleOnPeriodSliderStopDragging(float p_step, TimePeriodType p_timePeriodType)
            {
                base.HandleOnPeriodSliderStopDragging(p_step, p_timePeriodType);
                _frontView.EnablePeriodSliderBarInputs(true);

                DateTime previousDate = _frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS].currentPeriod.endDate;
                if (_frontView.GetMainCard().GetCardDate() == previousDate)
                {
                    _frontView.StopPlayforward(delegate
                    {
                        ChangeStep(StepType.FRONTVIEW_WAITING_ENTER_SANDBOX);
                    });
                }
                else
                {
                    AttemptToStartPlayforward();
                }
            }
        }

        protected class StepTimePerspectiveSelectLastCard : Strategy.StepTimePerspectiveSelectLastCard
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                Debug.Log("StepTimePerspectiveSelectLastCard  ");
                base.Start(p_strategy, p_view, p_args);

                // These two handlers are assigned with =, replacing any delegate already stored
                // rather than adding to it.
                _timePerspectiveView.onStrategyEnterSelectedPeriod = HandleEnterSelectedPeriod;
                _timePerspectiveView.onSelectCardToChangeTimePeriod = HandleOnChangeTimePeriod;

                _timePerspectiveView.ListenTimeSliderEvents();

                AudioManager.instance.TurnDownBackgroundVolume();

                _timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(false);

                _timePerspectiveView.CanvasSliderChangeReticleColorToDisabled();

                // Removing before adding keeps at most one subscription, even if Start runs more
                // than once.
                _timePerspectiveView.onFinishActivation -= HandleFinishActivation;
                _timePerspectiveView.onFinishActivation += HandleFinishActivation;
            }

            /// <summary>
            /// Shows the time-perspective canvas for the main card's period, periods dictionary and
            /// date in the current slider mode. It then unsubscribes itself, so it runs once per
            /// activation.
            /// </summary>
            private void HandleFinishActivation()
            {

                Debug.Log("Learn Strategy Finish Activation " + _sliderModeType);
                _timePerspectiveView.ShowCanvas(_timePerspectiveView.GetMainCardData(false).timePeriodVO, _timePerspectiveView.GetTimePeriodsDictionary(), _timePerspectiveView.GetMainCardData(false).date, _sliderModeType);
                _timePerspectiveView.onFinishActivation -= HandleFinishActivation;
            }

            /// <summary>
            /// Left empty here, so entering the selected period does nothing unless a derived step
            /// overrides it.
            /// </summary>
            protected virtual void HandleEnterSelectedPeriod()
            {

            }

            /// <summary>
            /// The time-periods dictionary is updated to the chosen card's date. The select button
            /// is enabled only when that date equals the earliest environment date of the card's
            /// time period. Any other card goes through HideHintTimePerspectiveSelectLastCard,
            /// which disables the button again.
            /// </summary>
            protected virtual void HandleOnChangeTimePeriod(Card p_card)
            {

                _timePerspectiveView.UpdateTimePeriodsDict(p_card.GetCardDate());
                if (p_card.GetCardDate() == p_card.GetCardData().timePeriodVO.GetEarliestEnvironmentDate())
                {
                    HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW);

                    ShowNewRectangleHintStepTimePerspectiveSelectLastCard(hintOptions);
                    _timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(true);
                }
                else
                {
                    HideHintTimePerspectiveSelectLastCard();
                }
            }

            /// <summary>
            /// Empty in this class. Derived steps override it to draw the hint, while the button
            /// enabling stays in HandleOnChangeTimePeriod.
            /// </summary>
            protected virtual void ShowNewRectangleHintStepTimePerspectiveSelectLastCard(HintOptions p_hintOptions)
            {

            }

            protected virtual void HideHintTimePerspectiveSelectLastCard()
            {
                _timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(false);
            }

        }

        protected class StepSandboxWaitingForSelectSecurity : Strategy.StepSandboxWaitingForSelectSecurity
        {

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                // Removes the "ANALYSIS_END" instruction hint shown by the waiting-enter-sandbox
                // step, then shows the sandbox entry rectangle hint in its place.
                HintManager.instance.HideTargetHint("ANALYSIS_END", HintManager.HintTransitionType.NONE);
                HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW);

                hintOptions.useOldLogicPosition = true;

                HintManager.instance.ShowNewRectangleHintAtScreenPosition("SANDBOX_ENTER_ANALISE_DATA", false, 420f, Vector2.zero, hintOptions);
            }

            /// <summary>
            /// Overrides without calling base. Once the second value card has opened, taps on the
            /// main card's business objects are no longer handled by this step.
            /// </summary>
            protected override void HandleFinishOpenSecondValueCard()
            {
                _sandboxView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
            }
        }

        protected class StepSandboxCreateGroups : Strategy.StepSandboxCreateGroups
        {
            /// <summary>
            /// After the base setup, group creation is listened to and sandbox inputs are turned
            /// off. The hold-finger handler is attached only if the card already holds a security
            /// of type SECURITY_GROUP.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                _createGroupsSandboxState.onGroupCreation += HandleOnGroupCreation;
                _sandboxView.EnableInputs(false);
                if (_sandboxView.GetCardListBusinessObjectByType<Security>(BusinessObjectType.SECURITY).Find(x => x.GetSecurityType() == Security.SecurityType.SECURITY_GROUP) != null)
                {
                    _sandboxView.onHoldFingerOnMainCard += HandleOnHoldFingerOnMainCard;
                }
            }
        }

        protected class StepFrontViewWaitingEnterSandbox : Strategy.StepFrontViewWaitingEnterSandbox
        {
            /// <summary>
            /// Removes exactly the four handlers that SetupFrontViewWaitingEnterSandbox adds. The
            /// two lists must stay in step.
            /// </summary>
            public override void Finish()
            {
                _frontView.onTapMainCardBusinessObject -= HandleOnStrategyTapMainCardBusinessObjectWithoutTransations;
                _frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
                _frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
                _frontView.onFinishedCloseInfoCard -= HandleOnStrategyFinishCloseInfoCard;
            }

            /// <summary>
            /// Subscribes the step's handlers, sets the playback button to a disabled PLAY state,
            /// and turns on the toggle buttons, slider, benchmark markers and the "ANALYSIS_END"
            /// instruction hint.
            /// </summary>
            protected virtual void SetupFrontViewWaitingEnterSandbox()
            {
                _frontView.onTapMainCardBusinessObject += HandleOnStrategyTapMainCardBusinessObjectWithoutTransations;
                _frontView.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
                _frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
                _frontView.onFinishedCloseInfoCard += HandleOnStrategyFinishCloseInfoCard;

                _frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                _frontView.EnableToggleButtonsInputs(true);
                _frontView.EnablePeriodSliderBarInputs(true);
                _frontView.EnableRulersBenchmarkMarkers();
                HintManager.instance.ShowNewInstructionHint("ANALYSIS_END", 624f);
            }

            /// <summary>
            /// The slider is locked while the info card is open.
            /// HandleOnStrategyFinishCloseInfoCard unlocks it when the card closes.
            /// </summary>
            protected virtual void HandleOnStrategyTapMainCardBusinessObjectWithoutTransations(BusinessObject p_businessObject)
            {
                _frontView.EnablePeriodSliderBarInputs(false);
                OpenInfoCardForBusinessObject(p_businessObject, false);
            }


            protected virtual void HandleOnStrategyFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
            {
                _frontView.EnablePeriodSliderBarInputs(true);
            }

            /// <summary>
            /// A successful circular hold transition opens the sandbox in DRAGDROP_VALUES state,
            /// then moves to SANDBOX_WAITING_FOR_SELECT_SECURITY.
            /// </summary>
            protected virtual void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                _frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, delegate
                {
                    ChangeView(View.ViewType.SANDBOX_VIEW, delegate
                    {
                        ChangeStep(StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY);
                    }, SandboxState.SandboxStateType.DRAGDROP_VALUES);
                });
            }

            /// <summary>
            /// The last step is endStep minus startStep. With startStep 10 and endStep 62, that is
            /// 52. Releasing the slider anywhere but exactly step 52 moves to
            /// FRONTVIEW_PLAYBACK_STOPPED, and releasing at 52 keeps this step.
            /// </summary>
            protected virtual void HandleOnPeriodSliderStopDragging(float p_currentStep, TimePeriodType p_timePeriodType)
            {
                float cardCurrentStepInPeriod = _frontView.GetMainCard().GetCardCurrentStepInPeriod();
                float lastStepInPeriod = _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - _frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;

                if (cardCurrentStepInPeriod != lastStepInPeriod)
                {
                    ChangeStep(StepType.FRONTVIEW_PLAYBACK_STOPPED);
                }
            }
        }

        protected class StepFrontViewWaitForOpenPosition : Strategy.StepFrontViewWaitForOpenPosition
        {
            protected Albeza.TimerNode _timerNodule;

            protected override void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                // With no open positions, a hold transition opens the sandbox in CREATE_GROUPS
                // state with COMBINED group handlers, then moves to SANDBOX_CREATE_GROUPS. With
                // positions open, the hold does nothing.
                if (p_card.GetBusinessObjectListByType<Position>(BusinessObjectType.POSITION).Count == 0)
                {//* To enter the sandbox for deep pressure, the Card cannot have any open positions
                    _frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, delegate
                    {
                        ChangeView(View.ViewType.SANDBOX_VIEW, delegate
                        {
                            ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
                        }, SandboxState.SandboxStateType.CREATE_GROUPS, SandboxViewRules.EnabledGroupHandlers.COMBINED);
                    });
                }
            }

            protected override void HandleOnStrategyTapMainCardResumeTrade()
            {
                // Leverage is checked before trading resumes. If an equity graphic complement is
                // showing, the loading indicator runs and playback is disabled while the axes
                // return to risk/return. Only then is the complement cleared and the step changed
                // to FRONTVIEW_TRADING.
                CheckLeverageTrade();
                if (_frontView.GetMainCard().GetEquityGraphicComplementState() != Card.EquityGraphicComplementType.NONE)
                {
                    PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.HANDHELD, false);
                    ((FrontViewCanvas)_frontView.canvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                    _frontView.GetMainCard().ChangeAxisValueTypes(Card.AxisValueType.RISK, Card.AxisValueType.RETURN, delegate
                    {
                        _frontView.GetMainCard().ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.NONE, true);
                        PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                        ChangeStep(StepType.FRONTVIEW_TRADING);
                    });
                }
                else
                {
                    ChangeStep(StepType.FRONTVIEW_TRADING);
                }
            }

            /// <summary>
            /// Only the index equal to the card's rounded current step is evaluated. There, book
            /// values of LONG positions are summed apart from all other directions. If initial cash
            /// plus realized gains at that step is below the larger absolute sum, the strategy is
            /// marked as leveraged. Example: cash 10000, gains 500, longs 6000 and 5000, short
            /// −2000: max 11000 &gt; 10500, so leveraged.
            /// </summary>
            private void CheckLeverageTrade()
            {
                Portfolio _portfolio = (Portfolio)_frontView.GetMainCard().GetActivePortfolioObject();

                List<Position> _listofpositions = _frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObjectType.POSITION);
                float _longusage = 0;
                float _shortusage = 0;
                if (_portfolio != null)
                {
                    for (int i = 0; i < _portfolio.GetPortfolioData().listBookValue.Count; i++)
                    {
                        if (i != _frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()) continue;
                        _longusage = 0;
                        _shortusage = 0;
                        for (int j = 0; j < _listofpositions.Count; j++)
                        {
                            if (_listofpositions[j].GetPositionData().listPositionType[i] == DirectionType.LONG)
                            {
                                _longusage += _listofpositions[j].GetPositionData().listBookValue[i];
                            }
                            else
                            {
                                _shortusage += _listofpositions[j].GetPositionData().listBookValue[i];
                            }
                        }
                    }
                }
                // If no portfolio exists or no index matched, both sums stay 0, so this maximum is
                // 0.
                float _maxLeverage = Mathf.Max(Mathf.Abs(_longusage), Mathf.Abs(_shortusage));

                if (_portfolio != null && _portfolio.GetPortfolioData().listInitialCash[_frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()] + _portfolio.GetPortfolioData().listRealizedGains[_frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()] < _maxLeverage)
                {
                    ((LearnStrategy)this._strategy)._hasLeveraged = true;
                }
            }
        }

        protected class StepTimePerspectiveAutomaticallyGoToGraph : Strategy.StepTimePerspectiveAutomaticallyGoToGraph
        {
            /// <summary>
            /// When the time-perspective entrance finishes, the graph view opens with the
            /// strategy's gains list as its argument, then the step becomes GRAPH.
            /// </summary>
            protected override void HandlerFinishEntranceTimePerspective()
            {
                ChangeView(View.ViewType.GRAPH_VIEW, () => ChangeStep(StepType.GRAPH), ((LearnStrategy)this._strategy)._listOfSecuritiesWithTransactionsGains);
            }
        }

        protected class StepGraph : Strategy.StepGraph
        {
            protected LearnStrategy _learnStrategy;
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                _learnStrategy = (LearnStrategy)_strategy;


                // Gains recorded in the finished-trading step count as sell positions, and an
                // empty or null list gives false. Both this flag and the leverage flag go to the
                // graph canvas, and the step then moves straight to END.
                bool hasSellPositions = _learnStrategy._listOfSecuritiesWithTransactionsGains != null &&
                _learnStrategy._listOfSecuritiesWithTransactionsGains.Count > 0;

                _graphView.InitializeCanvasData(hasSellPositions, _learnStrategy._hasLeveraged);
                ChangeStep(StepType.END);

            }

            /// <summary>
            /// Left empty, so the base StepGraph.Finish does not run when this step ends.
            /// </summary>
            public override void Finish()
            {

            }
        }

        protected class StepEnd : Strategy.StepEnd
        {
            protected GraphView _graphView;
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // The view is cast with as, so it is null unless this step starts on a GraphView,
                // and the calls below rely on it.
                _graphView = p_view as GraphView;

                PortfolioSerializedData portfolioData = _graphView.GetMainCardData().GetActivePortfolioData();
                List<CompositeIndexVO> listCompositeIndexVO = _graphView.GetBackendBusinessObjectData().GetListBusinessObjectVOByType<CompositeIndexVO>(BusinessObjectType.COMPOSITE_INDEX);
                List<CompositeIndexSerializedData> listCompositeIndexData = _graphView.GetMainCardData(false).GetListBusinessObjectDataForType<CompositeIndexSerializedData>(BusinessObjectType.COMPOSITE_INDEX);
                // The first composite index on the main card is used for performance, or null when
                // the card has none.
                CompositeIndexSerializedData compositeIndexData = listCompositeIndexData.Count > 0 ? listCompositeIndexData[0] : null;
                ((LearnStrategy)_strategy).SaveUserPortfolioPerformance(portfolioData, compositeIndexData, _graphView.GetTimePeriodsDictionary()[TimePeriodType.TRADING], ((LearnStrategy)_strategy)._currentLevel);
                // Performance is saved with the strategy's _currentLevel before onFinishStrategy
                // reports success, and the done button is offered last.
                _strategy.onFinishStrategy?.Invoke(true);
                OnShowDoneButton();
            }

            /// <summary>
            /// Inputs are re-enabled. The done button is shown and wired only when the table of
            /// contents has a next element for the current game's content. Otherwise it stays
            /// hidden, and nothing advances from here.
            /// </summary>
            protected virtual void OnShowDoneButton()
            {
                _graphView.EnableInputs(true);

                var hudCanvas = _graphView.canvas as GraphViewCanvas;

                if (BeltatoBackend.instance.TOCDataService.IsNextTOCElementAvailable(BeltatoBackend.instance.CurrentGame.contentID))
                {
                    hudCanvas.SetDoneButtonVisibility(true, 0f);
                    hudCanvas.onDoneButtonClick += HandleDoneButton;
                }
                else
                {
                    hudCanvas.SetDoneButtonVisibility(false, 0f);
                }

            }

            /// <summary>
            /// Unsubscribes first, so repeated clicks act at most once. If the strategy is still
            /// active, the canvas hides, and after hiding the button is hidden and onNextContent is
            /// raised.
            /// </summary>
            protected virtual void HandleDoneButton()
            {
                Debug.Log("LEARN STRATEGY HANDLE DONE BUTTON ");
                (_graphView.canvas as GraphViewCanvas).onDoneButtonClick -= HandleDoneButton;
                if (_strategy.isActive)
                {
                    (_graphView.canvas as GraphViewCanvas).Hide(false, () => { (_graphView.canvas as GraphViewCanvas).SetDoneButtonVisibility(false, 0f); _strategy.onNextContent?.Invoke(); });
                }
            }

            public override void Finish()
            {
                // Removes the done handler in case the button was never clicked. The pattern match
                // skips this when the view is null or its canvas is not a GraphViewCanvas.
                if (_graphView != null && _graphView.canvas is GraphViewCanvas hudCanvas)
                {
                    hudCanvas.onDoneButtonClick -= HandleDoneButton;
                }
                base.Finish();
            }
        }
    }
}
