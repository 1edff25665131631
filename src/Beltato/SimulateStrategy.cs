/*
 * Sets up and runs a strategy in simulation mode. InitializeDataForEnvironment does the setup in a
 * fixed order. It derives an analysis window and a trading window from the region's weekly date
 * list, builds the default main card data, and creates a simulation portfolio under the master
 * portfolio with 200000 initial cash. It then collects the latest simulate securities and the
 * default composite index, and hands all of it to a caller's callback. The rest of the session is
 * a step machine: CreateStep maps step types to the nested step classes. Each step wires view and
 * canvas events in Start and unwires them in Finish, then calls ChangeStep or ChangeView to move
 * on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beltato.Backend.VO;
using UnityEngine;
using Albeza;
using Beltato.Static;

namespace Beltato
{
    /// <summary>
    /// Base for simulation-mode strategies. It adds the shared canvas event wiring, the simulated
    /// environment setup, saving of results, and simulation-specific overrides of the base strategy
    /// steps.
    /// </summary>
    public abstract class SimulateStrategy : Strategy
    {
        /// <summary>
        /// Both constants count entries of the weekly date list, not calendar arithmetic. With 100
        /// weekly dates, the analysis window runs from index 99 - 52 - 26 = 21 to index 99 - 26 =
        /// 73, and trading starts at index 73. The same offsets are reused when the user moves the
        /// analysis end in the time perspective view.
        /// </summary>
        protected const int _weeksToAnalysisStart = 52;
        protected const int _weeksToTrandingEnd = 26;

        /// <summary>
        /// Raised by ResetStrategy with the current strategy type. StepFrontViewFinishedTrading
        /// reaches it once the results card has closed and the main card has been despawned.
        /// </summary>
        public event Action<StrategyType> onResetStrategy;

        /// <summary>
        /// Runs the base initialization first, then overwrites the leverage multiplier with -1.0
        /// and sets the mode to SIMULATE. Any value the base assigns to these two is replaced here.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();

            _leverageMultiplier = -1.0f;
            ModeType = ModeType.SIMULATE;
        }

        public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);

            // After the base activation has stored the views, every view is switched to
            // value-object data containers. Simulation cards are therefore fed by the value
            // objects built in this class.
            SetDataContainerTypeToViews(DataContainerType.VALUE_OBJECT);
        }

        public override void Deactivate()
        {
            base.Deactivate();
        }

        public void ResetStrategy()
        {
            onResetStrategy?.Invoke(strategyType);
        }
        /// <summary>
        /// Only the front view and the sandbox view get the stacked-tile and switch-form handlers.
        /// Views of any other type in _dictViews are left to the base subscriptions.
        /// </summary>
        protected override void ListenViewEvents()
        {
            base.ListenViewEvents();
            foreach (KeyValuePair<View.ViewType, View> item in _dictViews)
            {
                if(item.Key == View.ViewType.FRONT_VIEW
                    || item.Key == View.ViewType.SANDBOX_VIEW)
                {
                    // Each handler is removed before it is added. Calling ListenViewEvents again,
                    // for example on a later activation, therefore leaves exactly one subscription
                    // per event instead of firing each handler twice.
                    item.Value.onStackedTileUpdateSecuritiesCount -= HandleStackedTileUpdateSecuritiesCount;
                    item.Value.onStackedTileFormEnableInputs -= HandleEnableStackedTileFormInputs;
                    item.Value.onStackedTileFormDisableInputs -= HandleDisableStackedTileFormInputs;
                    item.Value.onStackedTileFormChangeIsInteractable -= HandleStackedTileChangeIfInteractable;
                    item.Value.onCardChangeFormToStackedTileForm -= HandleCardChangeFormToStackedTileForm;
                    item.Value.onRequestEnableSwitchFormButton -= HandleEnableSwitchFormButton;
                    item.Value.onRequestActivateSwitchFormButton -= HandleActivateSwitchFormButton;
                    item.Value.onStackedTileEnableDropdowns -= HandleStackedTileEnableDropdowns;

                    item.Value.onStackedTileUpdateSecuritiesCount += HandleStackedTileUpdateSecuritiesCount;
                    item.Value.onStackedTileFormEnableInputs += HandleEnableStackedTileFormInputs;
                    item.Value.onStackedTileFormDisableInputs += HandleDisableStackedTileFormInputs;
                    item.Value.onStackedTileFormChangeIsInteractable += HandleStackedTileChangeIfInteractable;
                    item.Value.onCardChangeFormToStackedTileForm += HandleCardChangeFormToStackedTileForm;
                    item.Value.onRequestEnableSwitchFormButton += HandleEnableSwitchFormButton;
                    item.Value.onRequestActivateSwitchFormButton += HandleActivateSwitchFormButton;
                    item.Value.onStackedTileEnableDropdowns += HandleStackedTileEnableDropdowns;

                }

            }
        }

        /// <summary>
        /// Holds the switch-form button's interactable state from the moment a view asked for it to
        /// be disabled. Enabling restores this state rather than forcing the button on. It starts
        /// true, so an enable request with no earlier disable makes the button interactable.
        /// </summary>
        bool _switchFormButtonLastState = true;
        /// <summary>
        /// A false request reads the current interactable state before disabling the button. A true
        /// request reapplies the saved state, so a button that was already off before the disable
        /// stays off afterwards.
        /// </summary>
        private void HandleEnableSwitchFormButton(bool p_value)
        {
            if (p_value == false)
            {
                _switchFormButtonLastState = _genericCanvas.GetSwitchFormInteractable();
                _genericCanvas.EnableSwitchFormButtonInputs(false);
            }
            else
            {
                _genericCanvas.EnableSwitchFormButtonInputs(_switchFormButtonLastState);
            }
        }

        private void HandleActivateSwitchFormButton(bool p_isActivated)
        {
            _genericCanvas.ActivateSwitchFormButton(p_isActivated);
        }
        private void HandleStackedTileUpdateSecuritiesCount(int p_securitiesCount, int p_availableSecuritiesCount)
        {
            _genericCanvas.GridDisplayUpdateSecuritiesCount(p_securitiesCount, p_availableSecuritiesCount);
        }
        /// <summary>
        /// Marks the stacked-tile form as editable. For the front or sandbox view it removes the
        /// main card's striped background, and for any view it enables the grid display inputs. The
        /// current view is cast with as, so the entry for FRONT_VIEW or SANDBOX_VIEW must really be
        /// that view class or the call fails on null.
        /// </summary>
        private void HandleEnableStackedTileFormInputs()
        {
            switch (_currentView)
            {
                case View.ViewType.FRONT_VIEW:
                    (_dictViews[_currentView] as FrontView).GetMainCard().DisableStripedBackground();
                    break;
                case View.ViewType.SANDBOX_VIEW:
                    (_dictViews[_currentView] as SandboxView).GetMainCard().DisableStripedBackground();
                    break;
            }
            _genericCanvas.EnableGridDisplayInputs(true);
        }

        private void HandleStackedTileEnableDropdowns(bool p_enabled)
        {
            _genericCanvas.GridDisplayEnableDropdowns(p_enabled);
        }

        /// <summary>
        /// The mirror of HandleEnableStackedTileFormInputs. It puts the striped background on the
        /// main card of the front or sandbox view and turns the grid display inputs off.
        /// </summary>
        private void HandleDisableStackedTileFormInputs()
        {
            switch (_currentView)
            {
                case View.ViewType.FRONT_VIEW:
                    (_dictViews[_currentView] as FrontView).GetMainCard().EnableStripedBackground();
                    break;
                case View.ViewType.SANDBOX_VIEW:
                    (_dictViews[_currentView] as SandboxView).GetMainCard().EnableStripedBackground();
                    break;
            }
            _genericCanvas.EnableGridDisplayInputs(false);
        }

        private void HandleStackedTileChangeIfInteractable(bool p_isInteractable)
        {
            _genericCanvas.EnableGridDisplaySelectionButtons(p_isInteractable);
        }

        /// <summary>
        /// Fills the grid display's sector dropdown and object-type list from the lists the card
        /// sends when it changes into the stacked-tile form.
        /// </summary>
        private void HandleCardChangeFormToStackedTileForm(List<string> p_listSector, List<string> p_listTypes)
        {
            _genericCanvas.GridDisplaySetUpSectorsDropdown(p_listSector);
            _genericCanvas.GridDisplaySetUpObjectTypes(p_listTypes);
        }
        /// <summary>
        /// Called on simulate and gamification
        /// </summary>
        protected void InitializeDataForEnvironment(PortfolioVO p_masterPortfolioVO, Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish)
        {
            //INITIALIZE VIEWS PLAYBACK TIMING!!!
            float analysisPlaybackDuration = 0.75f;
            // Both playback step durations default to 0.75 seconds. Pairs trading alone gets a 5
            // second trading step. The durations are pushed into the front view, so _dictViews
            // must hold a FrontView under FRONT_VIEW before this runs.
            float tradingPlaybackDuration = 0.75f;
            if (strategyType == StrategyType.PAIRS_TRADING)
            {
                tradingPlaybackDuration = 5f;
            }
            (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetAnalysisPlayforwardStepDuration(analysisPlaybackDuration);
            (_dictViews[View.ViewType.FRONT_VIEW] as FrontView).SetTradingPlayforwardStepDuration(tradingPlaybackDuration);
            //INITIALIZE VIEWS PLAYBACK TIMING!!!
            Dictionary<TimePeriodType, TimePeriodVO> dictTimePeriods = InitializeTimePeriodsForEnvironment();
            CardSerializedData serializedMainCardData = InitializeMainCardData(dictTimePeriods);//This is for the strategy data
            // The time periods are computed first because the main card date, the portfolio's
            // analysis and trading dates, and the card's time period all read from them. The
            // portfolio is created in the data manager here, before any security data is loaded.
            PortfolioVO strategyPortfolioVO = InitializeStrategyPortfolioVOForEnvironment(p_masterPortfolioVO, dictTimePeriods);
            // Securities come from the current user's region. The second argument is true only for
            // AD_HOC strategies. The list order carries over into the backend business object
            // data.
            List<SecurityVO> listSecurityVO = DataManager.instance.GetLatestSimulateSecurities(BeltatoBackend.instance.UserManager.User.region, strategyType == StrategyType.AD_HOC, ETFRenderMode.GENERAL);
            BackendBusinessObjectData backendBusinessObjectData = InitializeBackendBusinessObjectData(strategyPortfolioVO, listSecurityVO);//This is for the strategy data
            p_callbackFinish?.Invoke(serializedMainCardData, dictTimePeriods, backendBusinessObjectData);

            
        }

        /// <summary>
        /// Builds one TimePeriodVO for ANALYSIS and one for TRADING. Each is a clone of the default
        /// period after its earliest and latest dates have been set, then narrowed with
        /// SetCurrentPeriod. The earliest date depends on the strategy type, while the latest is
        /// the region's latest weekly update.
        /// </summary>
        private Dictionary<TimePeriodType, TimePeriodVO> InitializeTimePeriodsForEnvironment()
        {
            DateTime earliestDateUpdated = DataManager.instance.GetEarliestDateUpdated(strategyType, BeltatoBackend.instance.UserManager.User.region);
            DateTime latestDateUpdated = DataManager.instance.GetLatestDateUpdated(BeltatoBackend.instance.UserManager.User.region, AnalysisFrequencyType.WEEKLY);

            Dictionary<TimePeriodType, TimePeriodVO> dictTimePeriods = new Dictionary<TimePeriodType, TimePeriodVO>();

            List<AnalysisFrequencyType> analysisFrequencies = new List<AnalysisFrequencyType> { AnalysisFrequencyType.WEEKLY };

            TimePeriodVO masterTimePeriodVO = DataManager.instance.GetDefaultTimePeriod(BeltatoBackend.instance.CurrentMode, strategyType,
                                                                                       analysisFrequencies, BeltatoBackend.instance.UserManager.User.region);

            // The frequency list holds only WEEKLY, so this loop runs once. Adding frequencies
            // would require the switch below, which indexes the WEEKLY list directly, to change as
            // well.
            for (int i = 0; i < analysisFrequencies.Count; i++)
            {
                masterTimePeriodVO.SetEarliestAndLatestDates(earliestDateUpdated, latestDateUpdated, analysisFrequencies[i]);
            }

            List<TimePeriodType> listTimePeriodTypes = new List<TimePeriodType>() { TimePeriodType.ANALYSIS, TimePeriodType.TRADING };

            for (int i = 0; i < listTimePeriodTypes.Count; i++)
            {
                // Each period type works on its own object returned by Clone, so setting the
                // analysis window does not overwrite the trading window on the shared master.
                TimePeriodVO selectedTimePeriodVO = masterTimePeriodVO.Clone() as TimePeriodVO;
                DateTime startDate;
                DateTime endDate;


                switch (listTimePeriodTypes[i])
                {
                    case TimePeriodType.ANALYSIS:

                        // Indexes from the end of the weekly list. With Count 100, the start index
                        // is 99 - 52 - 26 = 21 and the end index is 73. The list needs at least 79
                        // entries, otherwise the start index is negative and the indexer throws
                        // ArgumentOutOfRangeException.
                        startDate = selectedTimePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.WEEKLY][selectedTimePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.WEEKLY].Count - 1 - _weeksToAnalysisStart - _weeksToTrandingEnd];
                        endDate = selectedTimePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.WEEKLY][selectedTimePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.WEEKLY].Count - 1 - _weeksToTrandingEnd];
                        break;

                    case TimePeriodType.TRADING:

                        startDate = selectedTimePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.WEEKLY][selectedTimePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.WEEKLY].Count - 1 - _weeksToTrandingEnd];
                        // Trading starts on the analysis end date, so the two windows share that
                        // week. Trading ends at latestDateUpdated itself rather than at the last
                        // list entry. The default branch cannot be reached, because the list above
                        // holds only ANALYSIS and TRADING; Add would throw on a repeated key.
                        endDate = latestDateUpdated;
                        break;
                    default:
                        startDate = default(DateTime);
                        endDate = default(DateTime);
                        break;
                }

                selectedTimePeriodVO.SetCurrentPeriod(startDate, endDate, listTimePeriodTypes[i], AnalysisFrequencyType.WEEKLY);

                dictTimePeriods.Add(listTimePeriodTypes[i], selectedTimePeriodVO);
            }

            return dictTimePeriods;
        }


        /// <summary>
        /// Builds a new simulation portfolio on every call. It is dated from the analysis period,
        /// and from the trading period when present, and owned by the current user's email. It
        /// starts with 200000 cash. The master portfolio must be non-null, because its portfolioID
        /// becomes the parent ID.
        /// </summary>
        private PortfolioVO InitializeStrategyPortfolioVOForEnvironment(PortfolioVO p_masterPortfolioVO, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
        {
            PortfolioVO strategyPortfolioVO = null;

            StrategyType strategy = strategyType;
            if (strategyPortfolioVO == null)
            {
                strategyPortfolioVO = new PortfolioVO();
                strategyPortfolioVO.analysisStartDate = p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate;
                strategyPortfolioVO.analysisEndDate = p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;
                if (p_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
                {
                    strategyPortfolioVO.tradingStartDate = p_dictTimePeriods[TimePeriodType.TRADING].currentPeriod.startDate;
                    strategyPortfolioVO.tradingEndDate = p_dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate;
                }
                strategyPortfolioVO.inceptionDate = BeltatoBackend.instance.CurrentDate;
                strategyPortfolioVO.investmentStrategy = strategy;
                strategyPortfolioVO.parentPortfolioID = p_masterPortfolioVO.portfolioID;
                strategyPortfolioVO.playMode = ModeType.SIMULATE;
                strategyPortfolioVO.portfolioType = PortfolioType.SIMULATION;
                strategyPortfolioVO.userID = BeltatoBackend.instance.UserManager.User.email;
                // Current cash is set from initialCash after it is assigned, so both start at
                // 200000. The description joins the user ID, the strategy name, the mode name and
                // the word Portfolio with single spaces.
                strategyPortfolioVO.initialCash = 200000f;
                strategyPortfolioVO.description = strategyPortfolioVO.userID + " " + GetNameForStrategyType(strategyType) + " " + GetNameForModeType(ModeType.SIMULATE) + " Portfolio";
                strategyPortfolioVO.setCurrentCash(strategyPortfolioVO.initialCash);
                DataManager.instance.createPortfolio(strategyPortfolioVO);
                // The portfolio is registered first, then linked under the master. The
                // sub-portfolio call reads strategyPortfolioVO.portfolioID after createPortfolio,
                // and passes the same initial cash and the constant 100.
                DataManager.instance.createSubPortfolio(p_masterPortfolioVO.portfolioID, strategyPortfolioVO.portfolioID, strategyPortfolioVO.initialCash, 100f);
            }

            return strategyPortfolioVO;
        }

        /// <summary>
        /// The default main card opens on the analysis end date, using the ANALYSIS period object
        /// itself. Its starting size is computed to fit the screen and is used for both
        /// originalCardSize and cardSize.
        /// </summary>
        private CardSerializedData InitializeMainCardData(Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
        {
            DateTime analysisEndDate = p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;
            TimePeriodVO timePeriodVO = p_dictTimePeriods[TimePeriodType.ANALYSIS];
            CardSerializedData defaultSerializedMainCardData = new CardSerializedData
            {
                date = analysisEndDate,
                timePeriodVO = timePeriodVO
            };
            defaultSerializedMainCardData.originalCardSize = defaultSerializedMainCardData.GetCalculatedScaleToFitScreen();
            //the card size is always specifically defined with the original size of card
            defaultSerializedMainCardData.cardSize = defaultSerializedMainCardData.originalCardSize;
            defaultSerializedMainCardData.maxScaling = new Vector2(10, 10);
            defaultSerializedMainCardData.minScaling = new Vector2(0, -10);
            // Both x and y ranges start inverted: the minimums at 9999 and the maximums at -9999.
            // The card starts in the spatial tile form with risk on x and return on y.
            defaultSerializedMainCardData.minXAxisValue = 9999;
            defaultSerializedMainCardData.maxXAxisValue = -9999;
            defaultSerializedMainCardData.minYAxisValue = 9999;
            defaultSerializedMainCardData.maxYAxisValue = -9999;
            defaultSerializedMainCardData.equityGraphicComplementState = Card.EquityGraphicComplementType.NONE;
            defaultSerializedMainCardData.currentForm = FormType.SPATIAL_TILE;
            defaultSerializedMainCardData.xAxisValueType = Card.AxisValueType.RISK;
            defaultSerializedMainCardData.yAxisValueType = Card.AxisValueType.RETURN;
            List<DataRequestType> listDataRequest = new List<DataRequestType>() {
            DataRequestType.PRICE_DATA
        };
            defaultSerializedMainCardData.listDataRequest = listDataRequest;
            // The card requests only price data and starts with a CASH business object backed by
            // value objects.
            defaultSerializedMainCardData.AddBusinessObject(BusinessObject.BusinessObjectType.CASH, DataContainerType.VALUE_OBJECT);
            return defaultSerializedMainCardData;
        }
        /// <summary>
        /// Adds the strategy portfolio first, then every security in list order, then the default
        /// composite index if it is not already present. A null security list throws at Count.
        /// </summary>
        private BackendBusinessObjectData InitializeBackendBusinessObjectData(PortfolioVO p_strategyPortfolioVO, List<SecurityVO> p_listSecurityVO)
        {
            BackendBusinessObjectData backendBusinessObjectData = new BackendBusinessObjectData();
            backendBusinessObjectData.AInitialize();
            backendBusinessObjectData.AddBusinessObjectVO(BusinessObject.BusinessObjectType.PORTFOLIO, p_strategyPortfolioVO);

            for (int i = 0; i < p_listSecurityVO.Count; i++)
            {
                backendBusinessObjectData.AddBusinessObjectVO(BusinessObject.BusinessObjectType.SECURITY, p_listSecurityVO[i]);
            }

            AddDefaultIndexVOToBackendBusinessObjectData(backendBusinessObjectData);

            return backendBusinessObjectData;
        }

        private void AddDefaultIndexVOToBackendBusinessObjectData(BackendBusinessObjectData p_backendBusinessObjectData)
        {
            if (!p_backendBusinessObjectData.CheckCompositeIndexInUse(BeltatoBackend.instance.UserManager.GetDefaultIndex().ToString()))
            {
                // Looks the default index up by its code string among all composite indexes. If no
                // index has that code, Find returns null, and that null is what gets passed to
                // AddBusinessObjectVO.
                CompositeIndexVO defaultCompositeIndexVO = DataManager.instance.getCompositeIndexes().Find(x => x.code == BeltatoBackend.instance.UserManager.GetDefaultIndex().ToString());

                p_backendBusinessObjectData.AddBusinessObjectVO(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, defaultCompositeIndexVO);
            }
        }

        /// <summary>
        /// Closes out a finished simulation in order. It builds the user performance record for the
        /// given level, stores it with the portfolio's return list, deletes the portfolio's tax
        /// lots, stamps the close date with the backend's current date, and deactivates the
        /// portfolio. The portfolio data and its portfolioVO must be non-null.
        /// </summary>
        protected void SaveUserPortfolioPerformance(PortfolioSerializedData p_portfolioData, CompositeIndexSerializedData p_compositeIndexData, CompositeIndexVO p_benchmarkCompositeIndexVO, TimePeriodVO p_timePeriodVO, int p_endedLevel = 0)
		{
            UserPerformanceVO userPerformanceVO = CreateUserPerformanceData(p_portfolioData, p_compositeIndexData, p_endedLevel);
           

            BeltatoBackend.instance.UserManager.AddUserPerformance(userPerformanceVO, p_portfolioData.portfolioVO.listReturn);
    
			// Tax lots are deleted only after AddUserPerformance has received the return list, so
			// the performance entry is recorded before the positions' lot data goes away.
			DataManager.instance.deleteTaxLotForLevel(p_portfolioData.portfolioVO);

			p_portfolioData.portfolioVO.closeDate = BeltatoBackend.instance.CurrentDate;
			DataManager.instance.deActivatePortfolio(p_portfolioData.portfolioVO);
		}

        /// <summary>
        /// Puts the front view playback button back to a disabled Play icon. StepStart calls it, so
        /// every simulation run begins with playback unavailable. The front view's canvas must be a
        /// FrontViewCanvas.
        /// </summary>
        public void ResetPlayButton()
        {
            FrontViewCanvas canvas = _dictViews[View.ViewType.FRONT_VIEW].canvas as FrontViewCanvas;
            canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
            canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
        }

        #region STEPS

        /// <summary>
        /// Maps step types to this class's nested step classes. Inside this class, names such as
        /// StepStart and StepEnd resolve to the nested overrides, not the base versions. Any step
        /// type without a case here, FRONTVIEW_SELECT_EQUITIES and
        /// FRONTVIEW_WAITING_FOR_OPEN_POSITION among them, is built by base.CreateStep.
        /// </summary>
        protected override StrategyStep CreateStep(StepType p_step)
        {
            StrategyStep step = null;

            switch (p_step)
            {
                case StepType.START:
                    step = new StepStart();
                    break;
                case StepType.FRONTVIEW_TRADING:
                    step = new StepFrontViewTrading();
                    break;
                case StepType.FRONTVIEW_TRADING_STOPPED:
                    step = new StepFrontViewTradingStopped();
                    break;
                case StepType.FRONTVIEW_FINISHED_TRADING:
                    step = new StepFrontViewFinishedTrading();
                    break;
                case StepType.FRONTVIEW_PLAYBACK_STOPPED:
                    step = new StepFrontViewPlaybackStopped();
                    break;
                case StepType.FRONTVIEW_AUTOMATIC_SELECT_SECURITY_FOR_SANDBOX:
                    step = new StepFrontViewAutomaticSelectSecurityForSandbox();
                    break;
                case StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY:
                    step = new StepSandboxWaitingForSelectSecurity();
                    break;
                case StepType.SANDBOX_CREATE_GROUPS:
                    step = new StepSandboxCreateGroups();
                    break;
                case StepType.TIMEPERSPECTIVE_SELECT_PERIOD:
                    step = new StepTimePerspectiveSelectPeriod();
                    break;
                case StepType.END:
                    step = new StepEnd();
                    break;
                default:
                    step = base.CreateStep(p_step);
                    break;
            }

            return step;
        }

        /// <summary>
        /// After the base start, the playback button is reset through the owning SimulateStrategy.
        /// The cast requires the strategy passed in to be a SimulateStrategy.
        /// </summary>
        protected class StepStart : Strategy.StepStart
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                Debug.Log("Simulate Strategy Base Class Strategy.StepStart ");
                base.Start(p_strategy, p_view, p_args);

                (_strategy as SimulateStrategy).ResetPlayButton();
            }
        }
        /// <summary>
        /// Moves the main card into the stacked-tile grid for picking equities. Playback is
        /// disabled, the rulers are hidden and gestures are locked. An input blocker covers the
        /// form change and is lifted only in the completion callback, so the user cannot act on a
        /// half-changed card.
        /// </summary>
        protected class StepFrontViewSelectEquities : Strategy.StepFrontViewSelectEquities
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                _frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                _frontView.HideRulers(0.4f);
                _frontView.SetMainCardGestureLocked(true);
                _genericCanvas.ActivateInputBlocker(true, false);
                // Everything inside runs after the card reaches STACKED_TILE. The subclass hook
                // runs before the blocker is lifted. The switch-form button is then shown, enabled
                // and pointed at HandleSwitchToSpatial, the grid display opens for this strategy
                // type, and the front view canvas is disabled.
                _frontView.GetMainCard().ChangeForm(FormType.STACKED_TILE, new System.Action(() =>
                {
                    HandleSwitchToStackedTile();
                    _genericCanvas.ActivateInputBlocker(false, false);
                    _genericCanvas.ActivateSwitchFormButton(true);
                    _genericCanvas.EnableSwitchFormButtonInputs(true);
                    _genericCanvas.SetSwitchFormButtonCallback(HandleSwitchToSpatial);
                    _genericCanvas.ShowGridDisplay(p_strategy.strategyType, true);
                    _frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.DISABLED);
                }));
            }

            /// <summary>
            /// An empty hook for derived steps. It runs inside the form-change callback while the
            /// input blocker is still up.
            /// </summary>
            protected virtual void HandleSwitchToStackedTile()
            {

            }

            /// <summary>
            /// Reverses the grid state set when the step started: the grid display is hidden, the
            /// switch-form button is removed, and the front view canvas state goes back to NONE.
            /// </summary>
            protected override void HandleSwitchToSpatial()
            {
                _genericCanvas.HideGridDisplay();
                _genericCanvas.ActivateSwitchFormButton(false);
                _frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            }
        }

        protected class StepSandboxWaitingForSelectSecurity : Strategy.StepSandboxWaitingForSelectSecurity
        {
            /// <summary>
            /// Handles only the first tap on a main card business object: after the base handling,
            /// this step unsubscribes itself, so later taps reach no handler from this step.
            /// </summary>
            protected override void HandleStrategyTapMainCardBusinessObject(BusinessObject p_businessObject)
            {
                base.HandleStrategyTapMainCardBusinessObject(p_businessObject);
                _sandboxView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
            }
            /// <summary>
            /// Opening the second value card also ends tap handling, without calling the base
            /// handler.
            /// </summary>
            protected override void HandleStartOpenSecondValueCard()
            {
                _sandboxView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
            }
        }

        /// <summary>
        /// Lets the user pick the analysis end card in the time perspective view. The two windows
        /// around it are recomputed with the same 52 and 26 week offsets used at setup. Entering
        /// the selection writes the dates into the active portfolio and returns to the front view.
        /// </summary>
        protected class StepTimePerspectiveSelectPeriod : Strategy.StepTimePerspectiveSelectPeriod
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                _timePerspectiveView.SelectCurrentSelectedDateType(TimePerspectiveView.DateType.ANALYSIS_END);
                // These are plain assignments rather than subscriptions, so they replace any
                // delegate already set on the view. Finish sets them back to null.
                _timePerspectiveView.onStrategyEnterSelectedPeriod = HandleEnterSelectedPeriod;
                _timePerspectiveView.onSelectCardToChangeTimePeriod = HandleOnChangeTimePeriod;
                _timePerspectiveView.ListenTimeSliderEvents();
                _timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(true);

                AudioManager.instance.TurnDownBackgroundVolume();
                // Removing before adding keeps a single subscription when Start runs more than
                // once. HandleFinishActivation also removes itself, so the canvas is shown once
                // per activation.
                _timePerspectiveView.onFinishActivation -= HandleFinishActivation;
                _timePerspectiveView.onFinishActivation += HandleFinishActivation;
            }


            /// <summary>
            /// Opens the time perspective canvas from the main card's current time period, the
            /// view's period dictionary, the card date and the slider mode. The card data is read
            /// three times here, each call using the same false argument.
            /// </summary>
            void HandleFinishActivation()
            {
                Debug.Log("Simulate Strategy " + _timePerspectiveView.GetMainCardData(false).timePeriodVO.currentPeriod.startDate + " " + _timePerspectiveView.GetMainCardData(false).timePeriodVO.currentPeriod.endDate);
                _timePerspectiveView.ShowCanvas(_timePerspectiveView.GetMainCardData(false).timePeriodVO, _timePerspectiveView.GetTimePeriodsDictionary(), _timePerspectiveView.GetMainCardData(false).date, _sliderModeType);
                _timePerspectiveView.onFinishActivation -= HandleFinishActivation;
            }




            /// <summary>
            /// Clears the two delegates assigned in Start. This does not call base.Finish and does
            /// not remove the onFinishActivation handler, which removes itself when it runs.
            /// </summary>
            public override void Finish()
            {
                _timePerspectiveView.onStrategyEnterSelectedPeriod = null;
                _timePerspectiveView.onSelectCardToChangeTimePeriod = null;
            }

            /// <summary>
            /// Runs when a card is chosen in the time perspective view. Nothing changes if the card
            /// sits on the current analysis start date, or if the card is not near the centre
            /// plane.
            /// </summary>
            protected virtual void HandleOnChangeTimePeriod(Card p_card)
            {
                Dictionary<TimePeriodType, TimePeriodVO> dictTimePeriod = _timePerspectiveView.GetTimePeriodsDictionary();
                DateTime cardDate = p_card.GetCardDate();

                TimePeriodVO analysisTimePeriodVO = dictTimePeriod[TimePeriodType.ANALYSIS];
                List<DateTime> listDateTimes = analysisTimePeriodVO.dictListEnvironmentDates[analysisTimePeriodVO.currentPeriod.analysisFrequencyType];
                if (cardDate != analysisTimePeriodVO.currentPeriod.startDate)
                {
                    int indexAnalysisEnd = listDateTimes.IndexOf(cardDate);
                    // The card counts as selected only when its local z lies strictly within half
                    // the card spacing of zero. With a spacing of 2, z must be between -1 and 1.
                    if (p_card.transform.localPosition.z < _timePerspectiveView.GetDistanceBetweenCards() * 0.5f && p_card.transform.localPosition.z > -(_timePerspectiveView.GetDistanceBetweenCards() * 0.5f))
                    {
                        // The offsets are list positions. In a 100-entry list, a card at index 30
                        // gives start index -22, which is clamped to DateTime.MinValue, and a
                        // trading end at index 56. A card at index 80 gives a trading end index of
                        // 106, which is past 99, so DateTime.MaxValue is used.
                        int indexAnalysisStart = indexAnalysisEnd - _weeksToAnalysisStart;
                        int indexTradingEnd = indexAnalysisEnd + _weeksToTrandingEnd;
                        DateTime analysisStart = indexAnalysisStart < 0 ? DateTime.MinValue : listDateTimes[indexAnalysisStart];
                        DateTime tradingEnd = indexTradingEnd > listDateTimes.Count - 1 ? DateTime.MaxValue : listDateTimes[indexTradingEnd];

                        // When the card already is the current analysis end, the selectable start
                        // and end dates are left as they are. UpdateTimePeriodsDict still runs
                        // with the card's date.
                        if (cardDate != analysisTimePeriodVO.currentPeriod.endDate)
                        {
                            _timePerspectiveView.SetSelectibleDate(TimePerspectiveView.DateType.ANALYSIS_START, analysisStart);
                            _timePerspectiveView.SetSelectibleDate(TimePerspectiveView.DateType.TRADING_END, tradingEnd);
                        }

                        _timePerspectiveView.UpdateTimePeriodsDict(p_card.GetCardDate());
                    }
                }
            }

            /// <summary>
            /// The view's delegate is cleared before the canvas hides, so it no longer points at
            /// this handler while the hide animation runs.
            /// </summary>
            protected virtual void HandleEnterSelectedPeriod()
            {
                _timePerspectiveView.onStrategyEnterSelectedPeriod = null;
                _timePerspectiveView.HideCanvas(new System.Action(() =>
                {
                    PortfolioSerializedData portfolioSerializedData = _timePerspectiveView.GetMainCardData(false).GetActivePortfolioData();
                    Dictionary<TimePeriodType, TimePeriodVO> dictTimePeriods = _timePerspectiveView.GetTimePeriodsDictionary();

                    // Trading dates are written before analysis dates, and both are written only
                    // when a TRADING period exists. Without one, the portfolio data keeps its
                    // earlier dates.
                    if (dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
                    {
                        portfolioSerializedData.SetTradingStartAndEndDate(dictTimePeriods[TimePeriodType.TRADING].currentPeriod.startDate, dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate);
                        portfolioSerializedData.SetAnalisysStartAndEndDate(dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate, dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate);

                    }
                    // The step changes only after the front view change has finished, so
                    // FRONTVIEW_SELECT_EQUITIES starts against the front view.
                    ChangeView(View.ViewType.FRONT_VIEW, () => { ChangeStep(StepType.FRONTVIEW_SELECT_EQUITIES); });
                }));
            }
        }

        /// <summary>
        /// Adds nothing to the base step. Start only forwards to the base implementation.
        /// </summary>
        protected class StepFrontViewAutomaticEnterSandbox : Strategy.StepFrontViewAutomaticEnterSandbox
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
            }
        }

        /// <summary>
        /// Turns the main card's reaction state on, then disables the front view playback button
        /// straight away; the disable does not wait for the timer. After 0.25 seconds it plays a
        /// circular fade to the sandbox background, then opens the sandbox view in the
        /// create-groups state with combined group handlers, and finally starts
        /// SANDBOX_AUTOMATIC_CREATE_GROUPS.
        /// </summary>
        protected class StepFrontViewAutomaticSelectSecurityForSandbox : Strategy.StepFrontViewAutomaticSelectSecurityForSandbox
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                _frontView.GetMainCard().SetReactionState(true);

                Timer.WaitSeconds(0.25f, () =>
                {
                    _frontView.GetMainCard().ChangeBackgroundWithCircularFade(Card.CardBackgroundType.SANDBOX, Vector3.zero, () =>
                    {
                        ChangeView(View.ViewType.SANDBOX_VIEW, () => { ChangeStep(StepType.SANDBOX_AUTOMATIC_CREATE_GROUPS); }, SandboxState.SandboxStateType.CREATE_GROUPS, SandboxViewRules.EnabledGroupHandlers.COMBINED);
                    });
                });
                (_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            }
        }

        protected class StepFrontViewTradingStopped : Strategy.StepFrontViewTradingStopped
        {
            /// <summary>
            /// Replaces the base slider handling. When the slider is released with the card on the
            /// trading end date, the step becomes FRONTVIEW_FINISHED_TRADING. Any other release
            /// leaves the step unchanged.
            /// </summary>
            protected override void HandleOnPeriodSliderStopDragging(float p_percentage, TimePeriodType p_timePeriodType)
            {
                DateTime tradingEndDate = _frontView.GetTimePeriodsDictionary()[TimePeriodType.TRADING].currentPeriod.endDate;
                DateTime cardMainCardData = _frontView.GetMainCard().GetCardDate();

                if (cardMainCardData == tradingEndDate)
                {
                    ChangeStep(StepType.FRONTVIEW_FINISHED_TRADING);
                }
            }
        }

        protected class StepFrontViewFinishedTrading : Strategy.StepFrontViewFinishedTrading
        {
            protected int _currentCompetitionLevel;
            protected bool _isCompetitionEnabled;


            protected int _initialPositionCount;

            protected bool _switchFormButtonLastState = true;

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {

                base.Start(p_strategy, p_view, p_args);
                
                 // The position count at the start of this step is the baseline.
                 // HandleCloseInfoCard compares against it to decide whether the period slider may
                 // be used again. _progressSaved is reset so each run saves results once.
                 _initialPositionCount = _frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count;
                 _progressSaved = false;
                
            }

            public override void Finish()
            {
                base.Finish();
             
                _frontView.onTapMainCardBusinessObject -= HandleTapPortfolio;
				_frontView.onSimulatePortfolioInfoCardPressedOnNextButton -= HandleOnButtonNextClick;
			}

			/// <summary>
			/// Works in steps counted from the period start. With startStep 10 and endStep 36 the
			/// final step is 26; a release at any other step returns to FRONTVIEW_TRADING_STOPPED.
			/// The comparison is exact float equality.
			/// </summary>
			protected override void HandleOnPeriodSliderStopDragging(float p_stepPercentage, TimePeriodType p_timePeriodType)
			{
				float cardCurrentStep = _frontView.GetMainCard().GetCardCurrentStepInPeriod();
				float finalStepInTradingPeriod = _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - _frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;

				if (cardCurrentStep != finalStepInTradingPeriod)
				{
					ChangeStep(StepType.FRONTVIEW_TRADING_STOPPED);
				}
			}
            /// <summary>
            /// The first portfolio on the card, cached when all positions are closed. It carries
            /// the result hint and is what HandleTapPortfolio hides.
            /// </summary>
            private Portfolio _portfolio;

            private bool _progressSaved;

            /// <summary>
            /// Reacts only to equity, group and predefined-security info cards. Once the last
            /// position is closed, this handler unsubscribes and the card scales to show
            /// everything.
            /// </summary>
            protected override void HandleCloseInfoCard(InfoCard.InfoCardType p_cardType)
            {
                if (p_cardType == InfoCard.InfoCardType.EQUITY_INFO || p_cardType == InfoCard.InfoCardType.GROUP_INFO || p_cardType == InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO)
                {
                    if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0)
                    {
                        _frontView.onFinishedCloseInfoCard -= HandleCloseInfoCard;
                        _frontView.GetMainCard().ScaleCardToShowAllBusinessObjects(true, 1, EaseType.LINEAR, delegate
                        {
                            // The null check runs the hint setup once per step instance. It takes
                            // the first PORTFOLIO on the card, so the card must hold at least one
                            // portfolio, otherwise indexing [0] throws.
                            if (_portfolio == null)
                            {
                                List<Portfolio> listPortfolios = _frontView.GetMainCard().GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);
                                _portfolio = listPortfolios[0];
                               
                                Timer.WaitFrames(4, () =>
                                {
                                    // The hint is shown four frames later, after the scaling has
                                    // had frames to move the card. It goes on the right when the
                                    // portfolio's x plus 3 passes the card's horizontal centre
                                    // plus half its width. For a card at x 0 with width 10, a
                                    // portfolio at 2.5 gives 5.5, which exceeds 5, so the hint
                                    // shows on the right.
                                    bool showResultLeft = _portfolio.transform.position.x + 3 > _frontView.GetMainCard().transform.position.x + _frontView.GetMainCard().GetCardSize().x / 2 ? false : true;
									_portfolio.ShowResultHintPortfolio(showResultLeft);
                                });

								_frontView.EnablePeriodSliderBarInputs(false, true);

								
                                _frontView.onTapMainCardBusinessObject -= HandleTapPortfolio;
                                _frontView.onTapMainCardBusinessObject += HandleTapPortfolio;
                            }
                        });
                    }
                    else
                    {
                        // While positions remain, the slider is usable only if the count matches
                        // the count taken at Start. Closing even one position keeps the slider
                        // locked.
                        if (_initialPositionCount == _frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count)
                        {
                            _frontView.EnablePeriodSliderBarInputs(true, true);
                        }
                        else
                        {
                            _frontView.EnablePeriodSliderBarInputs(false, true);
                        }
                    }
                    

                }
            }

            protected override void HandleTapBusinessObjectWithTransactions(BusinessObject p_businessObject)
            {
                base.HandleTapBusinessObjectWithTransactions(p_businessObject);

                // The slider is locked on every tap. With open positions, the tapped object's info
                // card opens with the true argument. With none open, tapping the portfolio saves
                // progress if not yet saved and opens the results card; other objects open with
                // false.
                _frontView.EnablePeriodSliderBarInputs(false, true);
                if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count > 0)
                {
                    OpenInfoCardForBusinessObject(p_businessObject, true);
                }
                else
                {
                    if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO)
					{
                        // Progress is saved once, before the results card first opens, and only
                        // when a portfolio is tapped with no positions open.
                        if (!_progressSaved)
                        {
                            _progressSaved = true;
                            SaveUserProgress ();
                        }
                        OpenSimulateResultsInfoCard((Portfolio)p_businessObject);

						_frontView.onSimulatePortfolioInfoCardPressedOnNextButton -= HandleOnButtonNextClick;
						_frontView.onSimulatePortfolioInfoCardPressedOnNextButton += HandleOnButtonNextClick;
					}
                    else
					{
						OpenInfoCardForBusinessObject(p_businessObject, false);
					}
                }
            }

			/// <summary>
			/// Starts the loading indicator and disables business object colliders so nothing else
			/// can be tapped. It calls this step's Finish, which drops the portfolio tap and
			/// Next-button handlers. Only then does it listen for the info card to finish closing
			/// and close it.
			/// </summary>
			private void HandleOnButtonNextClick()
            {
				PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO);

				_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);
				Finish();


				_frontView.onFinishedCloseInfoCard += HandleOnFinishedCloseInfoCard;
				_frontView.CloseInfoCard(false);
			}

			/// <summary>
			/// Unsubscribes itself, so the close is handled once. The reset happens only after the
			/// card is closed: the main card is cleaned and despawned, then onResetStrategy is
			/// raised.
			/// </summary>
			private void HandleOnFinishedCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				_frontView.onFinishedCloseInfoCard -= HandleOnFinishedCloseInfoCard;
				ResetCard();

                (_strategy as SimulateStrategy).ResetStrategy();
            }

			/// <summary>
			/// Cleans the card, hides the rulers and returns the card object to the CARD pool. The
			/// portfolio list is read from the same card after despawning, and each portfolio's
			/// result hint is destroyed.
			/// </summary>
			private void ResetCard()
            {
                Card card = _frontView.GetMainCard();
				card.Clean();

				_frontView.HideRulers(0.4f);
				PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, card.gameObject);

                List<Portfolio> listPortfolios = card.GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);
                for (int i = 0; i < listPortfolios.Count; i++)
                {
                    listPortfolios[i].DestroyResultHintPortfolio();
                }
            }

            /// <summary>
            /// Collects the data for SaveUserPortfolioPerformance. It uses the active portfolio's
            /// data, the benchmark value object from the backend business object data, and the
            /// composite index data from the card. Both lookups match on the default index code,
            /// and each is null if nothing matches. The TRADING period is passed with level 0.
            /// </summary>
            private void SaveUserProgress()
            {
                PortfolioSerializedData currentPortfolioData = _frontView.GetCardActivePortfolio().GetPortfolioData();

                CompositeIndexVO benchmarkCompositeIndexVO = _frontView.GetBackendBusinessObjectData().GetListBusinessObjectVOByType<CompositeIndexVO>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX).Find(x => x.code == BeltatoBackend.instance.UserManager.GetDefaultIndex().ToString());

                CompositeIndexSerializedData compositeIndexData = _frontView.GetMainCard().GetCardData(true).GetListBusinessObjectDataForType<CompositeIndexSerializedData>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX).Find(x => x.code == BeltatoBackend.instance.UserManager.GetDefaultIndex().ToString());

                (_strategy as SimulateStrategy).SaveUserPortfolioPerformance(currentPortfolioData, compositeIndexData, benchmarkCompositeIndexVO, _frontView.GetTimePeriodsDictionary()[TimePeriodType.TRADING], 0);
            }

			/// <summary>
			/// Hides the result hint on the first portfolio tap after the hint was shown, then
			/// unsubscribes. It relies on _portfolio having been set in HandleCloseInfoCard before
			/// this handler was subscribed.
			/// </summary>
			private void HandleTapPortfolio(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO)
				{
                    _frontView.onTapMainCardBusinessObject -= HandleTapPortfolio;
                    _portfolio.HideResultHintPortfolio();
                }
			}
		}


        protected class StepFrontViewWaitingEnterSandbox : Strategy.StepFrontViewWaitingEnterSandbox
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {

                base.Start(p_strategy, p_view, p_args);
                // The strategy, front view and canvas fields are assigned again after the base
                // start, and the hold-finger handler is then subscribed. Finish removes it after
                // base.Finish.
                _strategy = p_strategy;
                _frontView = p_view as FrontView;
                _frontViewCanvas = _frontView.canvas as FrontViewCanvas;
                _frontView.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;

            }

            public override void Finish()
            {
                base.Finish();
                _frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
            }

            /// <summary>
            /// An empty hook for derived steps to react when an info card finishes closing.
            /// </summary>
            protected virtual void HandleOnStrategyFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
            {

            }
            /// <summary>
            /// Opening an info card for an object without transactions first locks the period
            /// slider, then opens the card with false.
            /// </summary>
            protected virtual void HandleOnStrategyTapMainCardBusinessObjectWithoutTransations(BusinessObject p_businessObject)
            {
                _frontView.EnablePeriodSliderBarInputs(false, true);
                OpenInfoCardForBusinessObject(p_businessObject, false);
            }

            /// <summary>
            /// A hold on the main card attempts the circular transition to the sandbox. If it
            /// completes, the sandbox opens in drag-and-drop values mode and the step becomes
            /// SANDBOX_WAITING_FOR_SELECT_SECURITY.
            /// </summary>
            protected virtual void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                _frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () =>
                {
                    ChangeView(View.ViewType.SANDBOX_VIEW, () => { ChangeStep(StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY); }, SandboxState.SandboxStateType.DRAGDROP_VALUES);
                });
            }
        }


		protected class StepFrontViewWaitForOpenPosition : Strategy.StepFrontViewWaitForOpenPosition
		{
            /// <summary>
            /// A copy of the strategy's generic canvas taken at Start. It is used by the grid-close
            /// and resume-trade handlers, while other methods go through _strategy._genericCanvas
            /// directly.
            /// </summary>
            protected GenericCanvas _genericCanvas;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view, p_args);
                _genericCanvas = (_strategy as SimulateStrategy)._genericCanvas;

                _frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);

                // The switch-form button is shown and opens the grid. Finish clears its callback
                // and hides it, so the button does nothing once this step is over.
                p_strategy._genericCanvas.ActivateSwitchFormButton(true);
                p_strategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
            }

            public override void Finish()
            {
                base.Finish();
                _strategy._genericCanvas.SetSwitchFormButtonCallback(null);
                _strategy._genericCanvas.ActivateSwitchFormButton(false);
            }
            /// <summary>
            /// For Simulate and Gamification
            /// </summary>
            protected virtual void HandleShowGridView()
            {
                // The form is recorded so closing the grid returns to it. Every deactivated
                // security is re-shown first, including those hidden by an earlier grid close, so
                // the grid lists them all. The button is disabled until the stacked-tile change
                // completes.
                _previousFormType = _frontView.GetMainCard().GetCurrentForm();
                List<Security> listSecurities = new List<Security>(_frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));

                for (int i = 0; i < listSecurities.Count; i++)
                {
                    if (!listSecurities[i].IsActivated())
                    {
                        listSecurities[i].gameObject.SetActive(true);
                    }

                }

                _strategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                _frontView.HideRulers(0.4f);
                _frontView.GetMainCard().ChangeForm(FormType.STACKED_TILE, HandleFinishChangeToStackedTileForm);
            }

            protected virtual void HandleFinishChangeToStackedTileForm()
            {
                // While the grid is open, the hold handler is removed so the sandbox transition
                // cannot start. The button is switched to closing the grid, the canvas is
                // disabled, gestures are locked and the grid is shown.
                _frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
                _strategy._genericCanvas.SetSwitchFormButtonCallback(HandleCloseGridView);
                _strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                _frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.DISABLED);
                _frontView.SetMainCardGestureLocked(true);
                _strategy._genericCanvas.ShowGridDisplay(_strategy.strategyType, true);

                // If any security on the card is a security group, the stacked tile shows a
                // restriction trigger. Tapping it hides the trigger and opens the
                // STRATEGY_HAS_GROUPS popup, whose callback shows the trigger again.
                if (_frontView.GetCardData(true).GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY).Find(x => x.securityType == Security.SecurityType.SECURITY_GROUP) != null)
				{
                    
                    StackedTileForm __stackedTileForm = _frontView.GetMainCard().GetCurrentFormData() as StackedTileForm;
                    __stackedTileForm.ActivateRestrictionTrigger();
                    __stackedTileForm.onRestrictionTriggerTap = () =>
                    {
                        __stackedTileForm.DeactivateRestrictionTrigger();
                        _strategy.OpenRestrictionPopup
                        (
                            Static.Popup.AskType.STRATEGY_HAS_GROUPS,
                            () =>
                            {
                                __stackedTileForm.ActivateRestrictionTrigger();
                            }, null, false
                        );
                    };
                }
            }



            protected virtual void HandleCloseGridView()
            {
                // The grid closes only when the active equity count reaches the strategy's
                // MinActivated. With a minimum of 3 and 2 active, the grid stays open. The card is
                // moved to the analysis end date and the slider is locked in both cases.
                if (_frontView.GetCardData(true).numberOfActiveEquities >= _genericCanvas.GetSecurityLimitForStrategy(_strategy.strategyType).MinActivated)
                {
                    StackedTileForm __stackedTileForm = _frontView.GetMainCard().GetCurrentFormData() as StackedTileForm;
                    __stackedTileForm.DeactivateRestrictionTrigger();
                    __stackedTileForm.onRestrictionTriggerTap = null;
                    _genericCanvas.HideGridDisplay();
                    _genericCanvas.EnableSwitchFormButtonInputs(false);
                    _frontView.ShowRulers(0.4f);
                    _frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
                    System.Action callback = () =>
                    {
                        List<Security> listSecurities = new List<Security>(_frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));

                        // The removal list is rebuilt on every close, so it always holds the
                        // securities that were inactive at the latest close. They are only hidden
                        // here; StartFrontViewTrading removes them from the card.
                        _listCardToBeRemovedEquities.Clear();
                        for (int i = 0; i < listSecurities.Count; i++)
                        {
                            if (!listSecurities[i].IsActivated())
                            {
                                _listCardToBeRemovedEquities.Add(listSecurities[i]);
                                listSecurities[i].gameObject.SetActive(false);
                            }
                        }
                        _frontView.SetMainCardGestureLocked(false);
                        _genericCanvas.EnableSwitchFormButtonInputs(true);
                        _genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
                        _frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
                        _frontView.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
                        // After restoring gestures, the reopen button and a single hold
                        // subscription, the card's current securities are saved to the active
                        // portfolio.
                        _strategy.SaveCardSecuritiesToActivePortfolio(_frontView.GetMainCard().GetCardData(true));
                    };
                    _frontView.GetMainCard().ChangeForm(_previousFormType, callback);
                }
                _frontView.SetCardToAnalysisEndDate();
                _frontView.EnablePeriodSliderBarInputs(false, true);
            }

            /// <summary>
            /// The switch-form button is re-enabled before the base handler runs for the closed
            /// security info card.
            /// </summary>
            protected override void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
            {
                _strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                base.HandleOnStrategyCloseSecurityInfoCard(p_type);
            }

            /// <summary>
            /// The sandbox transition starts only while the card holds no positions. On success the
            /// card returns to SPATIAL_TILE, and the sandbox opens in create-groups mode with
            /// combined handlers, starting SANDBOX_AUTOMATIC_CREATE_GROUPS.
            /// </summary>
            protected override void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                if (p_card.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0)
                {
                    _frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () =>
                    {
                        _frontView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE);
                        ChangeView(View.ViewType.SANDBOX_VIEW, () => { ChangeStep(StepType.SANDBOX_AUTOMATIC_CREATE_GROUPS); }, SandboxState.SandboxStateType.CREATE_GROUPS, SandboxViewRules.EnabledGroupHandlers.COMBINED);
                    });
                }
            }

            /// <summary>
            /// Shows a loading indicator and disables playback while the axes change to risk and
            /// return. After the change it clears the equity graphic complement, stops the
            /// indicator, and starts trading.
            /// </summary>
            protected virtual void InsideHandleOnStrategyTapMainCardResumeTrade()
            {
                PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.HANDHELD);

                _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);

                _frontView.GetMainCard().ChangeAxisValueTypes(Card.AxisValueType.RISK, Card.AxisValueType.RETURN, () =>
                {

                    _frontView.GetMainCard().ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.NONE, true);
                    PersistentStaticCanvas.instance.StopLoadingIndicator();
                    StartFrontViewTrading();
                });
            }

            /// <summary>
            /// In this step the card changes into the SPATIAL_POINT form.
            /// </summary>
            protected override void CallChangeForm()
            {
                _frontView.GetMainCard().ChangeForm(FormType.SPATIAL_POINT);
            }

            /// <summary>
            /// After the base resume handling, the switch-form button is disabled so the grid
            /// cannot be opened once trading resumes.
            /// </summary>
            protected override void HandleOnStrategyTapMainCardResumeTrade()
            {
                base.HandleOnStrategyTapMainCardResumeTrade();
                _genericCanvas.EnableSwitchFormButtonInputs(false);
            }

            /// <summary>
            /// The switch-form button is also disabled after tapping an object with transactions,
            /// following the base handling.
            /// </summary>
            protected override void HandleOnStrategyTapMainCardBusinessObjectWithTransactions(BusinessObject p_businessObject)
			{
				base.HandleOnStrategyTapMainCardBusinessObjectWithTransactions(p_businessObject);
				_strategy._genericCanvas.EnableSwitchFormButtonInputs(false);
			}

            /// <summary>
            /// The switch-form button is hidden before trading starts. The securities hidden at the
            /// last grid close are removed from the card, so only active ones take part in trading.
            /// Then the step becomes FRONTVIEW_TRADING.
            /// </summary>
            protected void StartFrontViewTrading()
            {
                _strategy._genericCanvas.ActivateSwitchFormButton(false);
                for (int i = 0; i < _listCardToBeRemovedEquities.Count; i++)
                {
                    _frontView.GetMainCard().RemoveBusinessObject(_listCardToBeRemovedEquities[i]);
                }
                ChangeStep(StepType.FRONTVIEW_TRADING);
            }
		}

		protected class StepFrontViewPlayback : Strategy.StepFrontViewPlayback
		{
            protected override void HandleOnPeriodSliderStopDragging(float p_step, TimePeriodType p_timePeriodType)
            {
                base.HandleOnPeriodSliderStopDragging(p_step, p_timePeriodType);

                _frontView.EnablePeriodSliderBarInputs(false, true);

                // The slider is locked until playforward has stopped, then unlocked. If the card
                // stopped on the analysis end date, playforward is stopped once more before
                // attempting the step change. Otherwise playforward tries to start again.
                _frontView.StopPlayforward(() =>
                {
                    _frontView.EnablePeriodSliderBarInputs(true, true);
                    DateTime analysisEndDate = _frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS].currentPeriod.endDate;
                    DateTime cardMainCardData = _frontView.GetMainCard().GetCardDate();
                    if (cardMainCardData == analysisEndDate)
                    {
                        _frontView.StopPlayforward(() =>
                        {
                            StepFrontViewAttemptToStartPlayForwardChangeStep();
                        });
                    }
                    else
                    {
                        AttemptToStartPlayforward();
                    }
                });

            }
        }

		protected class StepSandboxAutomaticCreateGroups : Strategy.StepSandboxAutomaticCreateGroups
		{
            protected SandboxView _sandboxView;
            protected Strategy _strategy;
            protected SandboxCreateGroupsState _createGroupsSandboxState;
            protected SandboxViewCanvas _sandboxViewCanvas;
			/// <summary>
			/// Start does not call the base start. It only stores the strategy, the sandbox view,
			/// the view's current state cast to SandboxCreateGroupsState, and the sandbox canvas.
			/// The cast yields null if the sandbox is in any other state.
			/// </summary>
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
                _strategy = p_strategy;
                _sandboxView = p_view as SandboxView;
                _createGroupsSandboxState = _sandboxView.currentSandboxStateInstance as SandboxCreateGroupsState;
                _sandboxViewCanvas = _sandboxView.canvas as SandboxViewCanvas;
            }

            /// <summary>
            /// Finish does not call the base finish. It only removes the hold-finger handler,
            /// whatever subscription EnableHoldFingerOnMainCard left in place.
            /// </summary>
            public override void Finish()
            {
                _sandboxView.onHoldFingerOnMainCard -= HandleOnHoldFingerOnMainCard;
            }
            /// <summary>
            /// Before the card changes to the stacked tile, group handlers, rulers and the date
            /// text are hidden, and holding and the switch button are disabled. After the change,
            /// the button closes the grid, gestures are locked, the grid is shown, and the group
            /// restriction trigger is set up as in the front view.
            /// </summary>
            protected virtual void HandleShowGridView()
            {
                System.Action callback = () =>
                {
                    _strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                    _strategy._genericCanvas.SetSwitchFormButtonCallback(HandleCloseGridView);
                    _sandboxView.SetMainCardGestureLocked(true);
                    _strategy._genericCanvas.ShowGridDisplay(_strategy.strategyType, true);
                    if (_sandboxView.GetCardData(true).GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY).Find(x => x.securityType == Security.SecurityType.SECURITY_GROUP) != null)
                    {
                        StackedTileForm __stackedTileForm = _sandboxView.GetMainCard().GetCurrentFormData() as StackedTileForm;
                        __stackedTileForm.ActivateRestrictionTrigger();
                        __stackedTileForm.onRestrictionTriggerTap = () =>
                        {
                            __stackedTileForm.DeactivateRestrictionTrigger();
                            _strategy.OpenRestrictionPopup
                            (
                                Static.Popup.AskType.STRATEGY_HAS_GROUPS,
                                () =>
                                {
                                    __stackedTileForm.ActivateRestrictionTrigger();
                                }, null, false
                            );
                        };
                    }
                };
                _createGroupsSandboxState.HideGroupHandlers();
                _sandboxView.HideRulers(0.4f);
                EnableHoldFingerOnMainCard(false);
                _sandboxViewCanvas.ShowDateTimeText(false);
                _strategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                _sandboxView.GetMainCard().ChangeForm(FormType.STACKED_TILE, callback);
            }
            protected virtual void HandleCloseGridView()
            {
                // Uses the same minimum active equity check as the front view. Below the minimum
                // nothing happens at all: the grid stays open, and no rulers, handlers or date
                // text are restored.
                if (_sandboxView.GetMainCard().GetCardData(true).numberOfActiveEquities >= _strategy._genericCanvas.GetSecurityLimitForStrategy(_strategy.strategyType).MinActivated)
                {
                    StackedTileForm __stackedTileForm = _sandboxView.GetMainCard().GetCurrentFormData() as StackedTileForm;
                    __stackedTileForm.DeactivateRestrictionTrigger();
                    __stackedTileForm.onRestrictionTriggerTap = null;
                    _strategy._genericCanvas.HideGridDisplay();
                    _sandboxView.ShowRulers(0.4f);
                    _sandboxViewCanvas.ShowDateTimeText(true);
                    _createGroupsSandboxState.ShowGroupHandlers();

                    System.Action callback = () =>
                    {

                        List<Security> listSecurities = new List<Security>(_sandboxView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));


                        for (int i = 0; i < listSecurities.Count; i++)
                        {
                            // Inactive securities are only hidden here, not kept for removal. A
                            // later grid open from the front view's step re-shows them.
                            if (!listSecurities[i].IsActivated())
                            {
                                listSecurities[i].gameObject.SetActive(false);
                            }
                        }

                        EnableHoldFingerOnMainCard(true);
                        // Once the card is back in SPATIAL_TILE, holding is re-enabled, and the
                        // ratio box accrual complement is drawn for the ANALYSIS period. The
                        // button is pointed back at opening the grid, gestures are unlocked, and
                        // the securities are saved to the active portfolio.
                        _sandboxView.GetMainCard().ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL, true, _sandboxView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS]);
                        _strategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
                        _strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                        _sandboxView.SetMainCardGestureLocked(false);
                        _strategy.SaveCardSecuritiesToActivePortfolio(_sandboxView.GetMainCard().GetCardData(true));
                    };
                    _strategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                    _sandboxView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, callback);
                }
            }
            /// <summary>
            /// For Simulate and Gamification
            /// </summary>
            protected virtual void EnableHoldFingerOnMainCard(bool p_value)
            {
                // The handler is always removed first, so at most one subscription exists whether
                // this is called with true once or many times.
                _sandboxView.onHoldFingerOnMainCard -= HandleOnHoldFingerOnMainCard;
                if (p_value)
                {
                    _sandboxView.onHoldFingerOnMainCard += HandleOnHoldFingerOnMainCard;
                }
            }

            /// <summary>
            /// A hold starts the circular transition back to the front view. On completion the
            /// switch button is hidden and the step becomes FRONTVIEW_WAITING_FOR_OPEN_POSITION.
            /// </summary>
            protected virtual void HandleOnHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                _sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, () =>
                {
                    _strategy._genericCanvas.ActivateSwitchFormButton(false);
                    ChangeView(View.ViewType.FRONT_VIEW, () => { ChangeStep(StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION); });
                });
            }
		}

		/// <summary>
		/// Declared with new, so it hides the base StepEnd. CreateStep builds this class for END.
		/// </summary>
		protected new class StepEnd : Strategy.StepEnd
        {
            protected FrontView _frontView;
            protected FrontViewCanvas _frontViewCanvas;
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                _frontView = p_view as FrontView;
                _frontViewCanvas = _frontView.canvas as FrontViewCanvas;

                // After the base end, the front view canvas is hidden and onFinishStrategy is
                // raised with true. The view passed in must be a FrontView.
                _frontViewCanvas.Hide(true, null);
                _strategy.onFinishStrategy?.Invoke(true);
            }
        }
        #endregion
    }
}
