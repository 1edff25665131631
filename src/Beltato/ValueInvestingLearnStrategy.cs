/*
 * Runs the value-investing lesson in learn mode. Activate subscribes to hint events from the front
 * and sandbox views, loads the data for the chosen level, shows the front view and then starts the
 * step chain at START. The level is stored in _currentLevel and decides three things: which
 * sandbox axis-sort steps run, which group handlers are enabled, and which instruction hints
 * appear. Each hint handler first reads HintManager's current instruction state to hide the hint
 * the user has just completed, then shows the next hint for the event. The nested step classes
 * override base learn-strategy steps to join these pieces into one flow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;
using Beltato.Static.Popup;

namespace Beltato
{
    public class ValueInvestingLearnStrategy : LearnStrategy
    {
        /// <summary>
        /// Sets the strategy type after the base initialization, so this strategy reports
        /// VALUE_INVESTING.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();

            this.strategyType = StrategyType.VALUE_INVESTING;
        }

        /// <summary>
        /// Expects p_args[0] to be the master PortfolioVO and p_args[1] to be the level as an int.
        /// The casts throw if the types differ, and indexing throws if fewer than two arguments are
        /// passed.
        /// </summary>
        public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);

            // Subscribes before the asynchronous data load starts, so view hint events raised from
            // here on already reach the handlers below.
            ListenViewsHintEvents();

            PortfolioVO __masterPortfolioVO = (PortfolioVO)p_args[0];
            int __level = (int)p_args[1];
            // Control returns through two callbacks: data loading finishes, then the front view
            // change finishes. Only after both does the strategy report that activation has
            // finished and enter the START step.
            InitializeDataForLevel(__masterPortfolioVO, __level, (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
            {
                ChangeView(View.ViewType.FRONT_VIEW, delegate
                {
                    FinishedActivateStrategy();

                    ChangeStep(StepType.START);
                }, p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
            });
        }

        /// <summary>
        /// If no step has started yet, _currentStep is null and only the base deactivation runs.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            _currentStep?.Finish();
        }

        /// <summary>
        /// Stores the level and clears _hasLeveraged before loading, so later steps and hint
        /// handlers read the new level. p_callbackFinish receives the card data, the time periods
        /// and the backend data once the value objects are built and scaled.
        /// </summary>
        private void InitializeDataForLevel(PortfolioVO p_masterPortfolioVO, int p_level, Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish)
        {
            _currentLevel = p_level;
            _hasLeveraged = false;

            // The experience space is looked up by a fixed first argument, the level and the
            // signed-in user's region.
            ExperienceSpaceVO __expSpaceVO = DataManager.instance.getExperienceSpace(3, p_level, BeltatoBackend.instance.UserManager.User.region);

            InitializeDataForExperienceSpace(
                BeltatoBackend.instance.UserManager.User.region, __expSpaceVO, p_masterPortfolioVO, false, (mainCardData, dictTimePeriods, backendBusinessObjectData) =>
                {
                    // Cyrivexl data is requested in addition to the default requests, because the
                    // ratio values for book, earnings and market come from it.
                    mainCardData.listDataRequest.Add(DataRequestType.FINALCIAL_DATA);

                    // Maps each portfolio id to its earliest transaction date for the
                    // recalculation below. Dictionary.Add throws if two portfolios share an id.
                    Dictionary<string, DateTime> startTransactionsDate = new Dictionary<string, DateTime>();
                    List<PortfolioSerializedData> portfolios = mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
                    for (int i = 0; i < portfolios.Count; i++)
                    {
                        startTransactionsDate.Add(portfolios[i].id, portfolios[i].earliestTransactionDate);
                    }
                    // Recalculates value objects for the ANALYSIS period. This uses the request
                    // list with the extra data request already appended, so that request is part
                    // of the recalculation.
                    backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, dictTimePeriods, mainCardData.listDataRequest, delegate
                    {
                        // Copies every recalculated value object, for every business object type,
                        // into the main card as a VALUE_OBJECT container. This must finish before
                        // scaling so that all objects are measured.
                        foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> __dataBusinessObject in backendBusinessObjectData.dictBusinessObjectVO)
                        {
                            BusinessObject.BusinessObjectType businessObjectType = __dataBusinessObject.Key;
                            List<object> listBusinessObjectVO = __dataBusinessObject.Value;
                            for (int boIndex = 0; boIndex < listBusinessObjectVO.Count; boIndex++)
                            {
                                mainCardData.AddBusinessObject(businessObjectType, DataContainerType.VALUE_OBJECT, listBusinessObjectVO[boIndex]);
                            }
                        }
                        // The analysis frequency is the step span of the current period. For
                        // example, startStep 10 and endStep 22 give 12, and the min/max scaling is
                        // fitted for that step distance.
                        int __currentAnalysisFrequency = mainCardData.timePeriodVO.currentPeriod.endStep - mainCardData.timePeriodVO.currentPeriod.startStep;
                        mainCardData.GetMinMaxScalingToFitBOsForStep(__currentAnalysisFrequency, out mainCardData.minScaling, out mainCardData.maxScaling);

                        // Delays the finish callback by two frames, so view changes start only
                        // after the card data has been filled in.
                        Timer.WaitFrames(2, () => p_callbackFinish?.Invoke(mainCardData, dictTimePeriods, backendBusinessObjectData));
                    }, startTransactionsDate);
                }, ETFRenderMode.GENERAL);
        }

        /// <summary>
        /// Maps levels 1, 2 and 3 to horizontal, vertical and combined grouping. Any other level,
        /// including 0, enables no group handlers.
        /// </summary>
        private SandboxViewRules.EnabledGroupHandlers GetEnableGroupHandlersForCurrentLevel()
        {
            switch (_currentLevel)
            {
                case 1: return SandboxViewRules.EnabledGroupHandlers.HORIZONTAL;
                case 2: return SandboxViewRules.EnabledGroupHandlers.VERTICAL;
                case 3: return SandboxViewRules.EnabledGroupHandlers.COMBINED;
                default: return SandboxViewRules.EnabledGroupHandlers.NONE;
            }
        }

        #region HINTS VIEW SIGNALS
        /// <summary>
        /// Only FRONT_VIEW and SANDBOX_VIEW get a handler; other view types in _dictViews are
        /// skipped. Each call adds one more subscription per view, because += does not replace an
        /// earlier one.
        /// </summary>
        private void ListenViewsHintEvents()
        {
            foreach (KeyValuePair<View.ViewType, View> kv in _dictViews)
            {
                switch (kv.Key)
                {
                    // The cast assumes the view stored under FRONT_VIEW is a FrontView; a
                    // different type throws InvalidCastException.
                    case View.ViewType.FRONT_VIEW: ((FrontView)kv.Value).onHintEvent += HandleOnFrontViewHintEvent; break;
                    case View.ViewType.SANDBOX_VIEW: ((SandboxView)kv.Value).onHintEvent += HandleOnSandboxViewHintEvent; break;
                }
            }
        }

        /// <summary>
        /// Works in two passes that must stay in this order. The first pass hides the current
        /// instruction hint if this event is the one that hint was waiting for. The second pass
        /// shows the hint for the next action. If the passes were swapped, the first would read the
        /// newly shown state instead of the one being completed.
        /// </summary>
        public void HandleOnFrontViewHintEvent(FrontView.FrontViewHintEventType p_hintEvent)
        {
            // Hint states not listed here, such as WAITING_OPEN_TRANSACTION or WAITING_INFOCARD,
            // are never hidden by this pass. They stay until a later ShowNewInstructionHint call.
            switch (HintManager.instance.GetCurrentInstructionHintState())
            {
                case "OPEN_INFOCARD":
                    if (p_hintEvent == FrontView.FrontViewHintEventType.ANALYSIS_SELECT_SECURITY_WITHOUT_TRANSACTION)
                        HintManager.instance.HideCurrentInstructionHint();
                    break;

                case "SWIPE_INFOCARD":
                    if (p_hintEvent == FrontView.FrontViewHintEventType.ANALYSIS_SECURITY_CARD_SWIPE_LEFT)
                        HintManager.instance.HideCurrentInstructionHint();
                    break;

                case "WAITING_START_TRADING":
                    if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_START)
                        HintManager.instance.HideCurrentInstructionHint();
                    break;

                case "WAITING_CLOSE_CONFIRM":
                    if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_POSITION)
                        HintManager.instance.HideCurrentInstructionHint();
                    break;

                case "TIME_VIEW_ENTER":
                    if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_ATTEMPT_TO_ENTER_TIME_VIEW)
                        HintManager.instance.HideCurrentInstructionHint();
                    break;

                // Unlike the other cases, TRADING_END is hidden by any event except reaching the
                // end of play-forward. That includes events that show a new hint in the second
                // pass.
                case "TRADING_END":
                    if (p_hintEvent != FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END)
                        HintManager.instance.HideCurrentInstructionHint();
                    break;
            }

            switch (p_hintEvent)
            {
                // The view's activation event starts the front-view hint sequence with
                // OPEN_INFOCARD.
                case FrontView.FrontViewHintEventType.ACTIVATE_VIEW:
                    Debug.Log("ACTIVATE_VIEW");
                    HintManager.instance.ShowNewInstructionHint("OPEN_INFOCARD", 624, HintManager.ColorType.YELLOW);
                    break;

                case FrontView.FrontViewHintEventType.ANALYSIS_FINISH_SHOW_SECURITY_CARD_WITHOUT_TRANSACTION:
                    HintManager.instance.ShowNewInstructionHint("SWIPE_INFOCARD", 624, HintManager.ColorType.YELLOW);
                    break;

                case FrontView.FrontViewHintEventType.ANALYSIS_FINISH_SHOW_SECURITY_CARD_WITH_TRANSACTION:
                    HintManager.instance.ShowNewInstructionHint("WAITING_OPEN_TRANSACTION", 624, HintManager.ColorType.YELLOW);
                    break;

                // Opening either a long or a short position from the card leads to the same
                // confirmation hint.
                case FrontView.FrontViewHintEventType.ANALYSIS_SECURITY_CARD_OPEN_LONG:
                case FrontView.FrontViewHintEventType.ANALYSIS_SECURITY_CARD_OPEN_SHORT:
                    HintManager.instance.ShowNewInstructionHint("WAITING_OPEN_CONFIRM", 624, HintManager.ColorType.YELLOW);
                    break;

                case FrontView.FrontViewHintEventType.ANALYSIS_CLOSE_SECURITY_CARD_WITH_TRANSACTION:
                    HintManager.instance.ShowNewInstructionHint("WAITING_INFOCARD", 624, HintManager.ColorType.YELLOW);
                    break;

                // Closing the card after a position was opened points the user to start trading.
                // ANALYSIS_TRANSACTION_OPENED_POSITION below shows the same hint.
                case FrontView.FrontViewHintEventType.ANALYSIS_CLOSE_SECURITY_CARD_WITH_TRANSACTION_POSITION_OPENED:
                    HintManager.instance.ShowNewInstructionHint("WAITING_START_TRADING", 624, HintManager.ColorType.YELLOW);
                    break;

                case FrontView.FrontViewHintEventType.ANALYSIS_CLOSE_SECURITY_CARD_WITHOUT_TRANSACTION:
                    // Shows OPEN_INFOCARD again only while the main card is in SPATIAL_POINT form.
                    // In any other form, closing the card without a transaction shows no new hint.
                    if (_dictViews[View.ViewType.FRONT_VIEW].GetMainCardData(false).currentForm == FormType.SPATIAL_POINT)
                        HintManager.instance.ShowNewInstructionHint("OPEN_INFOCARD", 624, HintManager.ColorType.YELLOW);
                    break;

                case FrontView.FrontViewHintEventType.ANALYSIS_TRANSACTION_OPENED_POSITION:
                    HintManager.instance.ShowNewInstructionHint("WAITING_START_TRADING", 624, HintManager.ColorType.YELLOW);
                    break;

                case FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END:
                    HintManager.instance.ShowNewInstructionHint("TRADING_END", 624, HintManager.ColorType.YELLOW);
                    break;

                case FrontView.FrontViewHintEventType.TRADING_FINISH_SHOW_SECURITY_CARD_WITH_TRANSACTION:
                    HintManager.instance.ShowNewInstructionHint("WAITING_CLOSE_TRANSACTION", 624, HintManager.ColorType.YELLOW);
                    break;

                // Closing either a long or a short position leads to the same close-confirmation
                // hint.
                case FrontView.FrontViewHintEventType.TRADING_SECURITY_CARD_CLOSE_LONG:
                case FrontView.FrontViewHintEventType.TRADING_SECURITY_CARD_CLOSE_SHORT:
                    HintManager.instance.ShowNewInstructionHint("WAITING_CLOSE_CONFIRM", 624, HintManager.ColorType.YELLOW);
                    break;

                case FrontView.FrontViewHintEventType.TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION_POSITION_OPENED:
                    HintManager.instance.ShowNewInstructionHint("TRADING_END", 624, HintManager.ColorType.YELLOW);
                    break;

                // Closing the card with a transaction and closing all positions both lead to the
                // time-view hint. Once shown, that hint is hidden by
                // TRADING_ATTEMPT_TO_ENTER_TIME_VIEW in the first pass.
                case FrontView.FrontViewHintEventType.TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION:
                case FrontView.FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_ALL_POSITIONS:
                    HintManager.instance.ShowNewInstructionHint("TIME_VIEW_ENTER", 624, HintManager.ColorType.YELLOW);
                    break;
            }
        }

        /// <summary>
        /// Branches on _currentLevel, because each level teaches a different axis (book, earnings
        /// or both) and a different grouping. A level outside 1–3 reaches only the sandbox-leave
        /// check at the end.
        /// </summary>
        public void HandleOnSandboxViewHintEvent(SandboxView.SandboxViewHintEventType p_hintEvent)
        {
            string __currentStrategyState = HintManager.instance.GetCurrentInstructionHintState();

            // Level 1 covers book to market only. Its drop-to-axis hint is a rectangle target
            // hint, so the target hint and the instruction hint are both hidden when the drop
            // succeeds.
            if (_currentLevel == 1)
            {
                if (__currentStrategyState == "DROP_BOOK_TO_AXIS" && p_hintEvent == SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_BOOK_TO_AXIS)
                {
                    HintManager.instance.HideTargetHint("DROP_BOOK_TO_AXIS");
                    HintManager.instance.HideCurrentInstructionHint();
                }

                switch (p_hintEvent)
                {
                    case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_BOOK_TO_MARKET:
                        HintManager.instance.HideTargetHint("DRAG_BOOK_TO_MARKET");
                        // Uses a centered yellow rectangle hint placed at Vector3.zero with the
                        // old positioning logic. It is closed by the DROP_BOOK_TO_AXIS hide calls
                        // above, or by the BM sort step's Finish or cancel handler.
                        HintOptions options = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
                        options.useOldLogicPosition = true;
                        HintManager.instance.ShowNewRectangleHintAtScreenPosition("DROP_BOOK_TO_AXIS", false, 624, Vector3.zero, options);
                        break;

                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_ACTIVATE_STATE:
                        HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_BM", 624, HintManager.ColorType.YELLOW);
                        break;

                    // Dragging the primary horizontal handle into the BELOW_4 range sends the user
                    // to exit the sandbox. Going back ABOVE_4 shows the group-creation hint again.
                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_BELOW_4:
                        HintManager.instance.ShowNewInstructionHint("SANDBOX_EXIT", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_ABOVE_4:
                        HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_BM", 624, HintManager.ColorType.YELLOW);
                        break;
                }
            }
            else if (_currentLevel == 2)
            {
                if (__currentStrategyState == "DROP_EARNINGS_TO_AXIS" && p_hintEvent == SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_EARNINGS_TO_AXIS)
                    HintManager.instance.HideCurrentInstructionHint();

                switch (p_hintEvent)
                {
                    case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_START_EARNINGS:
                        HintManager.instance.ShowNewInstructionHint("SPLIT_EARNINGS", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_EARNINGS:
                        HintManager.instance.ShowNewInstructionHint("DRAG_EARNINGS_TO_MARKET", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_EARNINGS_TO_MARKET:
                        HintManager.instance.ShowNewInstructionHint("DROP_EARNINGS_TO_AXIS", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_ACTIVATE_STATE:
                        HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_EM", 624, HintManager.ColorType.YELLOW);
                        break;

                    // Level 2 groups on the vertical handle, matching VERTICAL in
                    // GetEnableGroupHandlersForCurrentLevel. BELOW_4 leads to the sandbox exit
                    // hint.
                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_VERTICAL_BELOW_4:
                        HintManager.instance.ShowNewInstructionHint("SANDBOX_EXIT", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_VERTICAL_ABOVE_4:
                        HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_EM", 624, HintManager.ColorType.YELLOW);
                        break;
                }
            }
            else if (_currentLevel == 3)
            {
                // Hides the current drop-to-axis hint only when the matching drop event arrives. A
                // book drop does not clear an earnings hint, and an earnings drop does not clear a
                // book hint.
                switch (__currentStrategyState)
                {
                    case "DROP_BOOK_TO_AXIS":
                        if (p_hintEvent == SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_BOOK_TO_AXIS)
                            HintManager.instance.HideCurrentInstructionHint();
                        break;

                    case "DROP_EARNINGS_TO_AXIS":
                        if (p_hintEvent == SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_EARNINGS_TO_AXIS)
                            HintManager.instance.HideCurrentInstructionHint();
                        break;
                }

                switch (p_hintEvent)
                {
                    case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_BOOK_TO_MARKET:
                        HintManager.instance.HideTargetHint("DRAG_BOOK_TO_MARKET");
                        HintManager.instance.ShowNewInstructionHint("DROP_BOOK_TO_AXIS", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_START_EARNINGS:
                        HintManager.instance.ShowNewInstructionHint("SPLIT_EARNINGS", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_EARNINGS:
                        HintManager.instance.ShowNewInstructionHint("DRAG_EARNINGS_TO_MARKET", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.DRAGDROP_VALUES_DROP_EARNINGS_TO_MARKET:
                        HintManager.instance.ShowNewInstructionHint("DROP_EARNINGS_TO_AXIS", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_ACTIVATE_STATE:
                        HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_BM", 624, HintManager.ColorType.YELLOW);
                        break;

                    // Level 3 groups in two stages. Horizontal BELOW_4 moves on to the secondary
                    // vertical hint, and only secondary vertical BELOW_2 leads to the sandbox exit
                    // hint.
                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_BELOW_4:
                        HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_EM_SUB", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_ABOVE_4:
                        HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_BM", 624, HintManager.ColorType.YELLOW);
                        break;

                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_BELOW_2:
                        HintManager.instance.ShowNewInstructionHint("SANDBOX_EXIT", 624, HintManager.ColorType.YELLOW);
                        break;
                    case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_ABOVE_2:
                        HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_EM_SUB", 624, HintManager.ColorType.YELLOW);
                        break;
                }
            }

            // Checked after the level branches and for every level, so leaving the sandbox always
            // shows WAITING_INFOCARD, whatever the level.
            if (p_hintEvent == SandboxView.SandboxViewHintEventType.CREATE_GROUPS_LEAVE_SANDBOX)
                HintManager.instance.ShowNewInstructionHint("WAITING_INFOCARD", 624, HintManager.ColorType.YELLOW);
        }
        #endregion

        /// <summary>
        /// Replaces seven step types with this strategy's nested steps. Any other step type, for
        /// example SANDBOX_CREATE_GROUPS, is built by the base strategy.
        /// </summary>
        protected override Strategy.StrategyStep CreateStep(StepType p_step)
        {
            switch (p_step)
            {
                case StepType.START: return new StepStart();
                case StepType.FRONTVIEW_WAITING_ENTER_SANDBOX: return new StepFrontViewWaitingEnterSandbox();

                case StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY: return new StepSandboxWaitingForSelectSecurity();
                case StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_FRONT: return new StepTimePerspectiveAutomaticallyGoToFront();
                case StepType.SANDBOX_EP_CREATION_XAXIS_SORT: return new StepSandboxEPCreationXAxisSort();
                case StepType.SANDBOX_BM_CREATION_YAXIS_SORT: return new StepSandboxBMCreationYAxisSort();

                case StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION: return new StepFrontViewWaitForOpenPosition();
            }

            return base.CreateStep(p_step);
        }

        /// <summary>
        /// Runs the lesson intro and then moves to FRONTVIEW_WAITING_ENTER_SANDBOX.
        /// </summary>
        private class StepStart : LearnStrategy.StepStart
        {
            private ValueInvestingLearnStrategy _valueInvestingLearnStrategy;

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // Kept so the callbacks can read the level of this strategy instance.
                _valueInvestingLearnStrategy = _strategy as ValueInvestingLearnStrategy;

                // Waits two frames before showing the front view, then chains the camera
                // animation, the instructions popup and the step change, each one starting in the
                // previous one's completion callback.
                Timer.WaitFrames(2, () =>
                {
                    _frontView.gameObject.SetActive(true);
                    CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, delegate
                    {
                        // Inputs stay disabled while the instructions popup is open. When it
                        // closes, they return to the strategy's inputsEnabled setting rather than
                        // being forced on.
                        _frontView.EnableInputs(false);
                        InstructionsPopup.Instance.Show(new InstructionPopupOpenOptions(StrategyType.VALUE_INVESTING, _valueInvestingLearnStrategy._currentLevel), delegate
                        {
                            _frontView.EnableInputs(_strategy.inputsEnabled);
                            AudioManager.instance.PlayBackground("value", true, ModeType.LEARN, _valueInvestingLearnStrategy._currentLevel);
                            AudioManager.instance.TurnDownBackgroundVolume();
                            
                            // The canvas is shown with the card's played steps and analysis
                            // frequency before the step changes, so the next step starts with the
                            // canvas visible.
                            _frontView.ShowCanvas(_frontView.GetMainCardPlayedSteps(), _frontView.GetMainCard().GetAnalysisFrequency());
                            ChangeStep(StepType.FRONTVIEW_WAITING_ENTER_SANDBOX);
                        });
                    });
                });
            }

            /// <summary>
            /// Sets the card to the analysis end date through the front view.
            /// </summary>
            protected override void SetCardToAnalysisEndDate()
            {
                _frontView.SetCardToAnalysisEndDate();
            }
        }

        private class StepFrontViewWaitingEnterSandbox : LearnStrategy.StepFrontViewWaitingEnterSandbox
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // Runs the shared front-view setup after the base Start, so the base step state
                // exists before the setup uses it.
                SetupFrontViewWaitingEnterSandbox();
            }
        }

        private class StepSandboxWaitingForSelectSecurity : LearnStrategy.StepSandboxWaitingForSelectSecurity
        {
            /// <summary>
            /// After the second value card opens, the level picks the first axis sort. Levels 1 and
            /// 3 begin with book-to-market on the Y axis. Every other level, in practice 2, goes
            /// straight to earnings-to-price on the X axis.
            /// </summary>
            protected override void HandleFinishOpenSecondValueCard()
            {
                base.HandleFinishOpenSecondValueCard();

                if ((_strategy as ValueInvestingLearnStrategy)._currentLevel == 1 || (_strategy as ValueInvestingLearnStrategy)._currentLevel == 3)
                {
                    ChangeStep(StepType.SANDBOX_BM_CREATION_YAXIS_SORT);
                }
                else
                {
                    ChangeStep(StepType.SANDBOX_EP_CREATION_XAXIS_SORT);
                }
            }
        }

        private class StepTimePerspectiveAutomaticallyGoToFront : Strategy.StepTimePerspectiveAutomaticallyGoToFront
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // Removes every hint when the time-perspective step starts, so no sandbox or
                // front-view hint is left on screen.
                HintManager.instance.HideAndDestroyAllHints(false, null, false);
            }
        }

        private class StepSandboxEPCreationXAxisSort : Strategy.StepSandboxEPCreationXAxisSort
        {
            /// <summary>
            /// Once the X-axis transition ends, the sandbox switches to CREATE_GROUPS with the
            /// current level's handlers: VERTICAL on level 2 and COMBINED on level 3. The step
            /// changes only after the state change completes.
            /// </summary>
            protected override void HandleOnFinishAxisTransition()
            {
                _sandboxView.ChangeSandboxState(SandboxState.SandboxStateType.CREATE_GROUPS, delegate
                {
                    ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
                }, (_strategy as ValueInvestingLearnStrategy).GetEnableGroupHandlersForCurrentLevel());
            }
        }

        /// <summary>
        /// Adds the level-specific book-to-market flow: a rectangle drag hint, cancel handling and
        /// a level-dependent next step.
        /// </summary>
        private class StepSandboxBMCreationYAxisSort : Strategy.StepSandboxBMCreationYAxisSort
        {
            ValueInvestingLearnStrategy _valueInvestingLearnStrategy;

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                _valueInvestingLearnStrategy = _strategy as ValueInvestingLearnStrategy;

                // Clears the swipe hint left over from the front view before showing the drag
                // hint.
                HintManager.instance.HideTargetHint("SWIPE_INFOCARD");

                // Subscribed in Start and removed in Finish, so a cancel only sends the user back
                // while this step is active.
                _dragDropSandboxState.onCancelCreationBookMarketOrErningsPrice += HandleCancelCreationBookMarketOrEarningsPrice;

                HintOptions options = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
                options.useOldLogicPosition = true;
                // Shows the same kind of rectangle hint that the level 1 sandbox handler uses for
                // DROP_BOOK_TO_AXIS. That handler hides this DRAG_BOOK_TO_MARKET hint when the
                // drop event arrives.
                HintManager.instance.ShowNewRectangleHintAtScreenPosition("DRAG_BOOK_TO_MARKET", false, 624, Vector3.zero, options);
            }

            public override void Finish()
            {
                base.Finish();

                // Hides the level 1 rectangle target hint in case this step ends before the drop
                // happens.
                HintManager.instance.HideTargetHint("DROP_BOOK_TO_AXIS");

                _dragDropSandboxState.onCancelCreationBookMarketOrErningsPrice -= HandleCancelCreationBookMarketOrEarningsPrice;
            }

            /// <summary>
            /// On level 1 the Y axis is the only axis, so grouping starts with horizontal handlers.
            /// On level 3 the flow goes on to the earnings X-axis sort. For any other level nothing
            /// happens here, but level 2 never enters this step from
            /// StepSandboxWaitingForSelectSecurity.
            /// </summary>
            protected override void WaitForTransitionFinish()
            {
                if (_valueInvestingLearnStrategy._currentLevel == 1)
                    _sandboxView.ChangeSandboxState(SandboxState.SandboxStateType.CREATE_GROUPS, delegate
                    {
                        ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
                    }, _valueInvestingLearnStrategy.GetEnableGroupHandlersForCurrentLevel());
                else if (_valueInvestingLearnStrategy._currentLevel == 3)
                    ChangeStep(StepType.SANDBOX_EP_CREATION_XAXIS_SORT);
            }

            /// <summary>
            /// A cancelled drag returns the user to choosing a security, which selects the axis
            /// sort again by level.
            /// </summary>
            private void HandleCancelCreationBookMarketOrEarningsPrice()
            {
                HintManager.instance.HideTargetHint("DROP_BOOK_TO_AXIS");
                ChangeStep(StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY);
            }
        }

        /// <summary>
        /// Re-applies the strategy's input setting after the base Start, and limits clicks on the
        /// spatial-point form to non-security objects.
        /// </summary>
        private class StepFrontViewWaitForOpenPosition : LearnStrategy.StepFrontViewWaitForOpenPosition
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                _frontView.EnableInputs(p_strategy.inputsEnabled);
            }

            protected override void CallChangeForm()
            {
                // The securities list is read before ChangeForm, so the callback works on the
                // securities present when the change began.
                List<Security> __listSecurities = _frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                _frontView.GetMainCard().ChangeForm(FormType.SPATIAL_POINT, () =>
                {
                    // Disables colliders only for objects whose type is SECURITY, once the
                    // SPATIAL_POINT form change has finished. Other security types keep their
                    // colliders.
                    for (int i = 0; i < __listSecurities.Count; i++)
                    {
                        if (__listSecurities[i].GetSecurityType() == Security.SecurityType.SECURITY)
                            __listSecurities[i].SetColliderEnabled(false);
                    }
                });
            }
        }
    }
}
