/*
 * Sets up a beat-the-benchmark lab. START selects the first composite index and shows a green
 * hint. FRONTVIEW_PLAYBACK runs an ad hoc trading step in which holding a finger on the main card
 * moves to the sandbox's group creation, and that sandbox step returns to FRONTVIEW_PLAYBACK.
 * After the ad hoc step comes GRAPH_WAITING_FOR_SWIPE, and time perspective and graph steps are
 * also registered. A static flag limits the long-grid circle hint to the first security card
 * opened, across step instances, until Clean resets it.
 */
#region NameSpacesRegion

using Beltato;
using Beltato.Experiments.Steps;
using static Beltato.ExperimentStrategy;
using static Beltato.BusinessObject;
using static Beltato.Strategy;

#endregion

public class LabBeatTheEquityBenchmark : LabExperimentBase
{
    /// <summary>
    /// Static, so it lasts across step instances and across experiment instances; only Clean sets
    /// it back to false.
    /// </summary>
    private static bool _openedCardFirstTimeInAdhoc;

    #region privateMethods

    /// <summary>
    /// The 0 passed to ADHOCTradingStep has no effect, because that constructor always gives the
    /// base 0.
    /// </summary>
    protected override void InitializeSteps()
    {
        _dictSteps.Add(StepType.START, () => new StartStep());
        
        //Ad hoc Trading step
        _dictSteps.Add(StepType.FRONTVIEW_PLAYBACK, () => new ADHOCTradingStep(0));

        //SandBox Tutorial Steps
        _dictSteps.Add(StepType.SANDBOX_CREATE_GROUPS, () => new SandboxStep());

        _dictSteps.Add(StepType.GRAPH_WAITING_FOR_SWIPE, () => new GraphViewSwipeAnimationStep(4));
        _dictSteps.Add(StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH, () => new TimePerspectiveViewExperimentStep());
        _dictSteps.Add(StepType.GRAPH, () => new GraphViewExperimentStep(5));
    }

    #endregion

    #region publicMethods

    /// <summary>
    /// Clears only the static hint flag; the base Clean is not called here.
    /// </summary>
    public override void Clean()
    {
        _openedCardFirstTimeInAdhoc = false;
    }

    #endregion

    #region internal classes

    /// <summary>
    /// START step: it sets up the front view with the benchmark markers and shows a single green
    /// hint.
    /// </summary>
    private class StartStep : FrontViewExperimentStep
    {
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);

            // Sound
            AudioManager.instance.PlayBackground("momentum");

            // Canvas Part
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);

            _view.SetToggleButtonsVisibility(true);

            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetTimePeriodHUDVisibility(true);
            
            _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
            _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
            _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            //End Canvas Part

            // Card Part
            var indexes = _mainCard.GetBusinessObjectListByType<CompositeIndex>(BusinessObjectType.COMPOSITE_INDEX);
            // If the main card has no composite index, index 0 throws. The flag is set before
            // UpdateCardObjectsRepresentation, so the refreshed card shows the index as selected.
            indexes[0].GetBusinessObjectData().isSelected = true;

            _view.InitializeCurrentPeriodType(false);
            _mainCard.UpdateCardObjectsRepresentation();
            _view.EnableRulersBenchmarkMarkers();
            AdjustMinMaxScalingForMainCard(0.14f);
            //End Card Part
            SetAllInputs(true, true, false, false, false,false,false);
            _view.EnableToggleButtonsInputs(true);

            AddSubStep(() =>
                               {
                                   ShowHint(HintSettings.DefaultHintGreen());
                               });
            StartSubSteps(null, 1f);
        }

        /// <summary>
        /// Adds nothing of its own; it only calls the base.
        /// </summary>
        protected override void DisableAllInteractionsAndTimers()
        {
            base.DisableAllInteractionsAndTimers();
        }

        /// <summary>
        /// Unlike the other steps, this Finish does not call the base Finish; it only disables
        /// interactions and timers.
        /// </summary>
        public override void Finish()
        {
            DisableAllInteractionsAndTimers();
        }

        protected override StepType GetNextStep()
        {
            return StepType.FRONTVIEW_PLAYBACK;
        }

        public override StepType GetStepType()
        {
            return StepType.START;
        }

        /// <summary>
        /// Hints are hidden once the single green-hint substep is done.
        /// </summary>
        protected override void OnFinishedAllSubSteps()
        {
            base.OnFinishedAllSubSteps();
            HideAllHints();
        }
    }

    /// <summary>
    /// Sandbox step: it turns on combined group creation and hands control back to
    /// FRONTVIEW_PLAYBACK.
    /// </summary>
    private class SandboxStep : SandboxViewExperimentStep
    {
        private int _primaryQuantileValue;
        private int _secondaryQuantileValue;

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);

            _canvas.ShowDateTimeText(false);
            HideAllHints();
            // The null-conditional call skips enabling group creation when no create-groups state
            // instance exists.
            _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.COMBINED);
            // This subscription is matched by the unsubscribe in Finish.
            _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
        }

        protected override StepType GetNextStep()
        {
            return StepType.FRONTVIEW_PLAYBACK;
        }

        /// <summary>
        /// Only removes the hold handler; the base Finish is not called.
        /// </summary>
        public override void Finish()
        {
            _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
        }

        public override StepType GetStepType()
        {
            return StepType.SANDBOX_CREATE_GROUPS;
        }
    }

    private class ADHOCTradingStep : Beltato.ExperimentStrategy.ADHOCTradingStep
    {

        /// <summary>
        /// A new settings object is built on each read: no short trades, the close button is
        /// allowed, and confirming without investing is allowed.
        /// </summary>
        protected override FrontViewExperimentStep.TransactionSecuritySettings _transactionSettings
        {
            get
            {
                return TransactionSecuritySettings.DefaultTransactionSecuritySettings.SetAllowShortTransaction(false)
                .SetAllowCloseButtonTransaction(true)
                .SetAllowConfirmWithoutInvesting(true);
            }
        }
        /// <summary>
        /// p_hintOffset is ignored; the base always receives 0 and a null condition.
        /// </summary>
        public ADHOCTradingStep(int p_hintOffset) : base(0, null) { }
        /// <summary>
        /// BasicStart runs first. The starting hint is then chosen from the existing positions, and
        /// the hold handler is subscribed so a long press can open the sandbox. The card form
        /// changes after the substep has started.
        /// </summary>
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            BasicStart(p_strategy, p_view, p_args);
            
            UpdateCurrentHint();
            _view.EnableRulersBenchmarkMarkers();
            _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
            AddSubStep(() => {

                // The seventh input flag is turned on here, which the START step left off.
                SetAllInputs(true, true, false, false, true, false, true);

				 var hintSettings = HintSettings.DefaultHintYellow();
				 hintSettings = hintSettings.SetPosY(0.25f);
                 ShowHint(hintSettings.SetWidth(980));
                // The hint id is set to 2 after ShowHint, so it applies to the hints that follow,
                // including the 0.4 to 1.0 window registered next.
                _currentHintId = 2;
                AddHintAtInterval(0.4f, 1.0f);
                TransactionPlaySubstep();

            });
            StartSubSteps(null, 0f);
            _mainCard.ChangeForm(GetFormType(), () => { });
            
        }

        /// <summary>
        /// Runs only if the circular transition starts. When the sandbox view is reached in
        /// CREATE_GROUPS state, the substep is finished and the handler removed before Finish and
        /// the step change.
        /// </summary>
        protected void HandleOnStrategyHoldFingerOnMainCard(Card p_Card, FingerDownEvent p_fingerEvent)
        {
            _view.AttemptToStartCircularTransitionToSandbox(p_fingerEvent, () =>
            {
                ChangeView(View.ViewType.SANDBOX_VIEW, () =>
                {
                    FinishSubStep();
                    _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
                    Finish();
                    ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
                }, SandboxState.SandboxStateType.CREATE_GROUPS);
            });
        }

        public override void Finish()
        {
            base.Finish();
            HideAllHints();
            _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
        }

        /// <summary>
        /// Gives 1 when the card has at least one position, and 0 when the list is null or empty.
        /// </summary>
        protected void UpdateCurrentHint()
        {
            var listpositions = _mainCard.GetBusinessObjectListByType<Position>(BusinessObjectType.POSITION);
            _currentHintId = listpositions != null && listpositions.Count > 0 ? 1 : 0;
        }

        /// <summary>
        /// Every tap on a business object hides all hints before the base handling runs.
        /// </summary>
        protected override void HandleTapOnBusinessObject(BusinessObject p_businessObj)
        {
            HideAllHints();
            base.HandleTapOnBusinessObject(p_businessObj);
        }

        /// <summary>
        /// Because the flag is static, the circle hint appears only on the first non-portfolio card
        /// opened since the last Clean, even if this step is built again.
        /// </summary>
        protected override void HandleFinishOpenInfoCard(InfoCard.InfoCardType p_infoCardType)
        {
            if (!_openedCardFirstTimeInAdhoc && p_infoCardType != InfoCard.InfoCardType.PORTFOLIO_INFO)
            {
                _openedCardFirstTimeInAdhoc = true;
                ShowCircleHintForGrid(DirectionType.LONG);
            }
            
            // The open event calls the base open handler.
            base.HandleFinishOpenInfoCard(p_infoCardType);
        }

        protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
        {
            HideCircleHint();
            base.HandleTilesChanged(p_currentOwnedTiles, p_previousOwnedTiles);
        }

        protected override void HandleStartCloseInfoCard(InfoCard.InfoCardType type)
        {
            HideCircleHint();
            base.HandleStartCloseInfoCard(type);
        }

        /// <summary>
        /// If play is allowed, the hint moves to 2 and the hold handler is dropped. Otherwise the
        /// handler is removed and then added again, which leaves a single subscription, and the
        /// hint goes to 1. The yellow hint is shown again only while playback has not started.
        /// </summary>
        protected override void OnFinishedCloseInfoCard()
        {
            if (_allowPlayConditional())
            {
                _currentHintId = 2;
                _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
            }
            else
            {
                _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
                _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
                _currentHintId = 1;
            }
            if (!_isPlaybackStarted)
            {
                var hintSettings = HintSettings.DefaultHintYellow();
				hintSettings = hintSettings.SetPosY(0.25f);
				hintSettings = hintSettings.SetWidth(980f);
                ShowHint(hintSettings.AutoIncrementOnShow(false));
            }
        }

        /// <summary>
        /// After ad hoc trading the experiment goes to the graph swipe step, not back to START.
        /// </summary>
        protected override StepType GetNextStep()
        {
            return StepType.GRAPH_WAITING_FOR_SWIPE;
        }
    }

    #endregion
}
