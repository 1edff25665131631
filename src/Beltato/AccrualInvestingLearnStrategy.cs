/*
 * Runs the accrual learning mode. Activation reads a master portfolio and a level from the
 * arguments. It then loads that level's experience space for the user's region, adds the accrual
 * data requests and rebuilds the value objects for the analysis period. Only after that does it
 * open the front view and start the step chain at START. While active, it turns front-view and
 * sandbox hint events into instruction hints: an event first hides the hint it completes, then
 * shows the next one. CreateStep supplies accrual versions of seven step types, which chain
 * sandbox security selection to an X-axis sort, then a Y-axis accrual sort, then group creation.
 */
using Beltato;
using Beltato.Static.Popup;
using System;
using System.Collections.Generic;
using Albeza;
using static DBConnectionClasses.ExperienceSpace;
using static Beltato.FrontView;
using static Beltato.Strategy;
using static Beltato.View;

namespace Beltato
{
    /// <summary>
    /// Learning strategy tagged as ACCRUAL. Its steps are nested private subclasses built through
    /// CreateStep, so the base strategy gets them whenever it changes step.
    /// </summary>
    public class AccrualInvestingLearnStrategy : LearnStrategy
    {
        #region INITIALIZATION

        /// <summary>
        /// The strategy type is set after base initialization, so any value the base assigns is
        /// replaced by ACCRUAL.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();
            strategyType = StrategyType.ACCRUAL;
        }
        #endregion INITIALIZATION

        #region BASE OVERRIDES

        /// <summary>
        /// p_args[0] must be a PortfolioVO and p_args[1] a boxed int; a missing argument or another
        /// type throws before any data is loaded.
        /// </summary>
        public override void Activate(Dictionary<ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);

            // With the reset here, _currentStep stays null until ChangeStep(START) runs at the end
            // of the asynchronous load below.
            _currentStep = null;

            PortfolioVO l_masterPortfolioVO = (PortfolioVO)p_args[0];
            // Subscribes before the data load starts, so hint events raised during loading and the
            // START step already reach the handlers.
            ListenViewsHintEvents();
            int l_level = (int)p_args[1];

            // The load completes through callbacks: data ready, then the front view is opened with
            // the card data, time periods and business object data, then FinishedActivateStrategy,
            // then START. START must come after FinishedActivateStrategy.
            InitializeDataForLevel(l_masterPortfolioVO, l_level, (mainCardData, dictTimePeriods,  backendBusinessObjectData) =>
            {
                ChangeView(ViewType.FRONT_VIEW, () =>
                {
                    FinishedActivateStrategy();
                    ChangeStep(StepType.START);

                }, mainCardData, dictTimePeriods, backendBusinessObjectData);
            });
        }
        /// <summary>
        /// Hints are destroyed first, then the current step is finished, so the step's cleanup runs
        /// with no instruction hints on screen.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            HintManager.instance.HideAndDestroyAllHints();
            // No step is set yet when the strategy is left before the data load has finished.
            _currentStep?.Finish();
        }
        /// <summary>
        /// Stores the level and clears the leverage flag. It then gets the experience space for
        /// this level and the user's region and chains two asynchronous stages: experience-space
        /// setup, then value-object recalculation. p_callbackFinish receives the finished card
        /// data, time periods and backend data.
        /// </summary>
        private void InitializeDataForLevel(PortfolioVO p_masterPortfolioVO, int p_level, Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish)
        {
            _currentLevel = p_level;
            _hasLeveraged = false;
            ExperienceSpaceVO l_experienceSpace = DataManager.instance.getExperienceSpace(4, p_level, BeltatoBackend.instance.UserManager.User.region); 
            InitializeDataForExperienceSpace(BeltatoBackend.instance.UserManager.User.region, l_experienceSpace, p_masterPortfolioVO, false, (mainCardData, dictTimePeriods, backendBusinessObjectData) =>
            {
                mainCardData.listDataRequest.Add(DataRequestType.FINALCIAL_DATA);
                mainCardData.listDataRequest.Add(DataRequestType.ACCRUAL_DATA);

                // Maps each portfolio id on the main card to its earliest transaction date for the
                // recalculation. Dictionary.Add throws on a repeated id, so each portfolio must
                // appear once; with no portfolios the map is empty.
                Dictionary<string, DateTime> l_dictPortfolioIDEarliestTransactionDate = new Dictionary<string, DateTime>();
                List<PortfolioSerializedData> l_listPortfolioSerializedData = mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
                for (int i = 0; i < l_listPortfolioSerializedData.Count; i++)
                {
                    l_dictPortfolioIDEarliestTransactionDate.Add(l_listPortfolioSerializedData[i].id, l_listPortfolioSerializedData[i].earliestTransactionDate);
                }

                // Value objects are rebuilt for the analysis period with the cyrivexl and accrual
                // requests added above, so those two must be in the list before this call.
                backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, dictTimePeriods, mainCardData.listDataRequest, () =>
                {
                    // Copies every recalculated value object into the main card as a VALUE_OBJECT
                    // under its business object type. Types are visited in dictionary order, and
                    // objects in list order within each type.
                    foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> kvp in backendBusinessObjectData.dictBusinessObjectVO)
                    {
                        BusinessObject.BusinessObjectType businessObjectType = kvp.Key;
                        List<object> businessObjectVOList = kvp.Value;

                        for (int k = 0; k < businessObjectVOList.Count; k++)
                        {
                            mainCardData.AddBusinessObject(businessObjectType, DataContainerType.VALUE_OBJECT, businessObjectVOList[k]);
                        }
                    }

                    // The span of the current period in steps, from start to end. For example,
                    // startStep 10 and endStep 70 give 60. The min and max scaling that fit the
                    // business objects over that span are written into the card's own fields.
                    int l_totalStepsPeriod = mainCardData.timePeriodVO.currentPeriod.endStep - mainCardData.timePeriodVO.currentPeriod.startStep;
                    mainCardData.GetMinMaxScalingToFitBOsForStep(l_totalStepsPeriod, out mainCardData.minScaling, out mainCardData.maxScaling);

                    // The finish callback runs two frames later, not at once. A null callback is
                    // skipped by the null-conditional call.
                    Timer.WaitFrames(2, () =>
                    {
                        p_callbackFinish?.Invoke(mainCardData, dictTimePeriods, backendBusinessObjectData);
                    });
                }, l_dictPortfolioIDEarliestTransactionDate);


            }, ETFRenderMode.GENERAL);
        }
        /// <summary>
        /// Only the front view and the sandbox view raise hint events here; any other view type in
        /// _dictViews is ignored. Each matched view is cast to its concrete class, so a mismatched
        /// view under those keys throws.
        /// </summary>
        private void ListenViewsHintEvents()
        {
            foreach (KeyValuePair<ViewType, View> l_kvp in _dictViews)
            {
                switch (l_kvp.Key)
                {
                    case ViewType.FRONT_VIEW:
                        ((FrontView)l_kvp.Value).onHintEvent += HandleOnFrontViewHintEvent;
                        break;

                    case ViewType.SANDBOX_VIEW:
                        ((SandboxView)l_kvp.Value).onHintEvent += HandleOnSandboxViewHintEvent;
                        break;

                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Works in two phases. First, if the event completes the hint that is showing, that hint
        /// is hidden. Then the event picks the next hint to show. For example, with
        /// WAITING_START_TRADING showing, TRADING_PLAYFORWARD_START hides it, and since no show
        /// case matches that event, no new hint follows.
        /// </summary>
        public void HandleOnFrontViewHintEvent(FrontViewHintEventType p_hintEvent)
        {
            string l_currentInstructionHintState = HintManager.instance.GetCurrentInstructionHintState();

            switch (l_currentInstructionHintState)
            {
                case "SWIPE_INFOCARD":

                    if (p_hintEvent == FrontViewHintEventType.ANALYSIS_SECURITY_CARD_SWIPE_LEFT)
                    {
                        HintManager.instance.HideCurrentInstructionHint();
                    }
                    break;

                case "WAITING_START_TRADING":

                    if (p_hintEvent == FrontViewHintEventType.TRADING_PLAYFORWARD_START)
                    {
                        HintManager.instance.HideCurrentInstructionHint();
                    }
                    break;

                case "WAITING_CLOSE_CONFIRM":

                    if (p_hintEvent == FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_POSITION)
                    {
                        HintManager.instance.HideCurrentInstructionHint();
                    }
                    break;

                case "TIME_VIEW_ENTER":

                    if (p_hintEvent == FrontViewHintEventType.TRADING_ATTEMPT_TO_ENTER_TIME_VIEW)
                    {
                        HintManager.instance.HideCurrentInstructionHint();
                    }
                    break;
            }

            // The state is read again after the first switch. Any front-view event except reaching
            // the end dismisses TRADING_END; for example,
            // TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION hides it and then shows TIME_VIEW_ENTER
            // below.
            if (HintManager.instance.GetCurrentInstructionHintState() == "TRADING_END" && p_hintEvent != FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END)
            {
                HintManager.instance.HideCurrentInstructionHint();
            }

            //Show hint
            switch (p_hintEvent)
            {
                // Security card shown without a transaction: the player is asked to swipe the info
                // card. This hint is later hidden by ANALYSIS_SECURITY_CARD_SWIPE_LEFT.
                case FrontViewHintEventType.ANALYSIS_FINISH_SHOW_SECURITY_CARD_WITHOUT_TRANSACTION:
                    HintManager.instance.ShowNewInstructionHint("SWIPE_INFOCARD");
                    break;

                case FrontViewHintEventType.ANALYSIS_FINISH_SHOW_SECURITY_CARD_WITH_TRANSACTION:
                    HintManager.instance.ShowNewInstructionHint("WAITING_OPEN_TRANSACTION");
                    break;

                // Opening long and opening short both lead to the same confirmation hint.
                case FrontViewHintEventType.ANALYSIS_SECURITY_CARD_OPEN_LONG:
                case FrontViewHintEventType.ANALYSIS_SECURITY_CARD_OPEN_SHORT:
                    HintManager.instance.ShowNewInstructionHint("WAITING_OPEN_CONFIRM");

                    break;

                case FrontViewHintEventType.ANALYSIS_CLOSE_SECURITY_CARD_WITH_TRANSACTION:
                    HintManager.instance.ShowNewInstructionHint("WAITING_INFOCARD");
                    break;

                // Closing the card with a position open and confirming an opened position both
                // move the player on to starting trading.
                case FrontViewHintEventType.ANALYSIS_CLOSE_SECURITY_CARD_WITH_TRANSACTION_POSITION_OPENED:
                case FrontViewHintEventType.ANALYSIS_TRANSACTION_OPENED_POSITION:
                    HintManager.instance.ShowNewInstructionHint("WAITING_START_TRADING");
                    break;

                // The exemption in the check above keeps this event from dismissing TRADING_END,
                // which it is the one to show.
                case FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END:

                    HintManager.instance.ShowNewInstructionHint("TRADING_END");
                    break;

                case FrontViewHintEventType.TRADING_FINISH_SHOW_SECURITY_CARD_WITH_TRANSACTION:

                    HintManager.instance.ShowNewInstructionHint("WAITING_CLOSE_TRANSACTION");
                    break;

                case FrontViewHintEventType.TRADING_SECURITY_CARD_CLOSE_LONG:
                case FrontViewHintEventType.TRADING_SECURITY_CARD_CLOSE_SHORT:
                    HintManager.instance.ShowNewInstructionHint("WAITING_CLOSE_CONFIRM");
                    break;

                // Closing the card while a position is still open ends trading through the same
                // TRADING_END hint as reaching the end of play-forward.
                case FrontViewHintEventType.TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION_POSITION_OPENED:
                    HintManager.instance.ShowNewInstructionHint("TRADING_END");
                    break;

                // Closing the card after a transaction, or closing all positions, points to the
                // time view. That hint is later hidden by TRADING_ATTEMPT_TO_ENTER_TIME_VIEW.
                case FrontViewHintEventType.TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION:
                case FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_ALL_POSITIONS:
                    HintManager.instance.ShowNewInstructionHint("TIME_VIEW_ENTER");
                    break;
            }
        }
        /// <summary>
        /// Uses the same two phases as the front-view handler. Only the two drop-to-axis hints are
        /// hidden by a completing event here; every other transition relies on the show phase
        /// below.
        /// </summary>
        public void HandleOnSandboxViewHintEvent(SandboxView.SandboxViewHintEventType p_hintEvent)
        {
            string l_currentInstructionHintState = HintManager.instance.GetCurrentInstructionHintState();

            switch (l_currentInstructionHintState)
            {
                case "DROP_ACCRUAL_TO_AXIS":

                    if (p_hintEvent == SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_ACCRUAL_TO_AXIS)
                        HintManager.instance.HideCurrentInstructionHint();
                    break;

                case "DROP_EARNINGS_TO_AXIS":

                    if (p_hintEvent == SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_EARNINGS_TO_AXIS)
                        HintManager.instance.HideCurrentInstructionHint();
                    break;
            }

            switch (p_hintEvent)
            {
                // Earnings path: start, split, drag to market, then drop onto the axis. The last
                // hint is hidden by DRAGDROP_VALUES_DROP_EARNINGS_TO_AXIS.
                case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_START_EARNINGS:
                    HintManager.instance.ShowNewInstructionHint("SPLIT_EARNINGS");
                    break;
                case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_EARNINGS:
                    HintManager.instance.ShowNewInstructionHint("DRAG_EARNINGS_TO_MARKET");
                    break;
                case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_EARNINGS_TO_MARKET:
                    HintManager.instance.ShowNewInstructionHint("DROP_EARNINGS_TO_AXIS");
                    break;

                // This is the only hint in this strategy shown with the extra 650f and YELLOW
                // arguments.
                case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_START_ACCRUAL:
                    HintManager.instance.ShowNewInstructionHint("SPLIT_TA_TL", 650f, HintManager.ColorType.YELLOW);
                    break;
                // The first accrual split reuses the SPLIT_EARNINGS hint, the same one the
                // earnings path shows on start.
                case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_ACCRUAL1:
                    HintManager.instance.ShowNewInstructionHint("SPLIT_EARNINGS");
                    break;
                case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_ACCRUAL2:
                    HintManager.instance.ShowNewInstructionHint("SPLIT_ACCRUAL_CASH");
                    break;
                case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_ACCRUAL3:
                    HintManager.instance.ShowNewInstructionHint("DRAG_ACCRUAL_TO_RATIO");
                    break;
                // Accrual path ends with dropping on the axis. That hint is hidden above by
                // DRAGDROP_VALUES_DROP_ACCRUAL_TO_AXIS.
                case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_ACCRUAL_TO_RATIO:
                    HintManager.instance.ShowNewInstructionHint("DROP_ACCRUAL_TO_AXIS");
                    break;

                case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_ACTIVATE_STATE:
                    HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_ACC");
                    break;
                // Group creation alternates hints by drag result. A primary horizontal drag below
                // 4 leads to CREATE_GROUP_EM_SUB and one above 4 back to CREATE_GROUP_ACC. A
                // secondary vertical drag below 2 leads to SANDBOX_EXIT and one above 2 back to
                // CREATE_GROUP_EM_SUB.
                case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_BELOW_4:
                    HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_EM_SUB");
                    break;
                case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_ABOVE_4:
                    HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_ACC");
                    break;
                case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_BELOW_2:
                    HintManager.instance.ShowNewInstructionHint("SANDBOX_EXIT");
                    break;
                case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_ABOVE_2:
                    HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_EM_SUB");
                    break;
                // Leaving the sandbox shows WAITING_INFOCARD, the same hint as closing the
                // security card after a transaction.
                case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_LEAVE_SANDBOX:
                    HintManager.instance.ShowNewInstructionHint("WAITING_INFOCARD");
                    break;

            }
        }
        /// <summary>
        /// Step factory used on each ChangeStep. Seven step types get the accrual subclasses below,
        /// and every other type falls back to the base factory.
        /// </summary>
        protected override StrategyStep CreateStep(StepType p_step)
        {
            StrategyStep l_step;

            switch (p_step)
            {
                case StepType.START:
                    l_step = new StepStart();
                    break;

                case StepType.FRONTVIEW_WAITING_ENTER_SANDBOX:
                    l_step = new StepFrontViewWaitingEnterSandbox();
                    break;

                case StepType.SANDBOX_ACCRUAL_CREATION_YAXIS_SORT:
                    l_step = new StepSandboxAccrualCreationYAxisSort();
                    break;

                case StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY:
                    l_step = new StepSandboxWaitingForSelectSecurity();
                    break;

                case StepType.SANDBOX_EP_CREATION_XAXIS_SORT:
                    l_step = new StepSandboxEPCreationXAxisSort();
                    break;

                case StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION:
                    l_step = new StepFrontViewWaitForOpenPosition();
                    break;

                case StepType.SANDBOX_CREATE_GROUPS:
                    l_step = new StepSandboxCreateGroups();
                    break;

                default:
                    l_step = base.CreateStep(p_step);
                    break;

            }

            return l_step;
        }
        #endregion BASE OVERRIDES

        #region STEPS

        /// <summary>
        /// First step of the level: it plays the camera intro, shows the instructions popup, starts
        /// the music and the chart canvas, then hands over to waiting for the sandbox.
        /// </summary>
        private class StepStart : LearnStrategy.StepStart
        {
            /// <summary>
            /// The owning strategy, cast once so the level can be read inside the callbacks. The
            /// "as" cast yields null if the step is started by another strategy type.
            /// </summary>
            private AccrualInvestingLearnStrategy _accrualInvestingLearnStrategy;

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                _accrualInvestingLearnStrategy = _strategy as AccrualInvestingLearnStrategy;

                // Runs two frames later. The front view is activated before the camera animation,
                // and inputs stay off while the instructions popup is open.
                Timer.WaitFrames(2, () =>
                {
                    _frontView.gameObject.SetActive(true);
                    CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, () =>
                    {
                        _frontView.EnableInputs(false);
                        Beltato.Static.Popup.InstructionsPopup.Instance.Show(new InstructionPopupOpenOptions(StrategyType.ACCRUAL, _accrualInvestingLearnStrategy._currentLevel), () =>
                        {
                            // After the popup closes, input returns to the strategy's own
                            // inputsEnabled setting, not unconditionally on, before the step
                            // advances.
                            _frontView.EnableInputs(_strategy.inputsEnabled);
                            AudioManager.instance.PlayBackground("accrual", true, ModeType.LEARN, _accrualInvestingLearnStrategy._currentLevel);
                            AudioManager.instance.TurnDownBackgroundVolume();
                            _frontView.ShowCanvas(_frontView.GetMainCardPlayedSteps(), _frontView.GetMainCard().GetAnalysisFrequency());
                            ChangeStep(StepType.FRONTVIEW_WAITING_ENTER_SANDBOX);
                        });
                    });
                });
            }
            /// <summary>
            /// Moves the front view's card to the analysis end date.
            /// </summary>
            protected override void SetCardToAnalysisEndDate()
            {
                _frontView.SetCardToAnalysisEndDate();
            }
        }
        /// <summary>
        /// Base start runs first, then the sandbox entry setup, so the setup sees whatever state
        /// the base step prepares.
        /// </summary>
        private class StepFrontViewWaitingEnterSandbox : LearnStrategy.StepFrontViewWaitingEnterSandbox
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                SetupFrontViewWaitingEnterSandbox();
            }
        }
        /// <summary>
        /// Y-axis accrual sort; in this strategy it comes after the earnings X-axis sort.
        /// </summary>
        private class StepSandboxAccrualCreationYAxisSort : Strategy.StepSandboxAccrualCreationYAxisSort
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                //Ocultamos la flecha del infocard si estuviera activa
                HintManager.instance.HideTargetHint("SWIPE_INFOCARD", HintManager.HintTransitionType.NONE);

                base.Start(p_strategy, p_view, p_args);
            }
            /// <summary>
            /// When the axis transition ends, the sandbox switches to CREATE_GROUPS with COMBINED
            /// group handlers. The step changes only in that switch's completion callback.
            /// </summary>
            protected override void WaitForTransitionFinish()
            {
                _sandboxView.ChangeSandboxState(SandboxState.SandboxStateType.CREATE_GROUPS, () =>
                {
                    ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
                }, new object[] { SandboxViewRules.EnabledGroupHandlers.COMBINED });
            }

        }
        /// <summary>
        /// Opening the second value card leads to the earnings X-axis sort, after the base handling
        /// has run.
        /// </summary>
        private class StepSandboxWaitingForSelectSecurity : LearnStrategy.StepSandboxWaitingForSelectSecurity
        {
            protected override void HandleFinishOpenSecondValueCard()
            {
                base.HandleFinishOpenSecondValueCard();

                ChangeStep(StepType.SANDBOX_EP_CREATION_XAXIS_SORT);
            }
        }
        /// <summary>
        /// Earnings X-axis sort step; the info-card hint is hidden before the base start, as in the
        /// Y-axis step.
        /// </summary>
        private class StepSandboxEPCreationXAxisSort : Strategy.StepSandboxEPCreationXAxisSort
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                //Ocultamos la flecha del infocard si estuviera activa
                HintManager.instance.HideTargetHint("SWIPE_INFOCARD", HintManager.HintTransitionType.NONE);

                base.Start(p_strategy, p_view, p_args);
            }
            /// <summary>
            /// Does not call the base handler. When the X-axis transition ends, it goes straight to
            /// the Y-axis accrual sort.
            /// </summary>
            protected override void HandleOnFinishAxisTransition()
            {
                ChangeStep(StepType.SANDBOX_ACCRUAL_CREATION_YAXIS_SORT);
            }
        }
        private class StepFrontViewWaitForOpenPosition : LearnStrategy.StepFrontViewWaitForOpenPosition
        {
            /// <summary>
            /// The main card is shown as a spatial point, with a null completion callback.
            /// </summary>
            protected override void CallChangeForm()
            {
                _frontView.GetMainCard().ChangeForm(FormType.SPATIAL_POINT, null);
            }
        }
        #endregion STEPS
    }
}
