/*
 * Defines a lab experiment as a chain of guided steps keyed by step type, each built by a factory
 * only when needed. The start step prepares the front view and enables transactions that can never
 * be edited. The sandbox step runs four hints and advances only when both group handles report a
 * quantile of 2. The invest step shows four hints and records the popup and position hint IDs. The
 * trading step plays the timeline with short transactions disallowed. Every event handler that a
 * sub-step attaches is detached in Finish, in DisableAllInteractionsAndTimers, or once its goal is
 * met.
 */
using static Beltato.ExperimentStrategy;
using static Beltato.Strategy;
using Beltato;

public class LabDiversification : LabExperimentBase
{
    /// <summary>
    /// Each factory builds a fresh step when invoked. The trading step receives hint offset 11.
    /// </summary>
    protected override void InitializeSteps()
    {
        _dictSteps.Add(StepType.START,              () => new StartStep());
        _dictSteps.Add(StepType.SANDBOX_CREATE_GROUPS, () => new SandboxStep());
        _dictSteps.Add(StepType.SELECT_EQUITIES, () => new InvestGroupsStep());
        _dictSteps.Add(StepType.FRONTVIEW_PLAYBACK, () => new ADHOCTradingStep(11));
        _dictSteps.Add(StepType.END,                () => new EndExperimentStep(12));
    }

    #region VIEW STRATEGY STEPS

    /// <summary>
    /// Resets the front view with the analysis period selected and trading deactivated, and leaves
    /// the playback button visible but disabled. It then runs two hint sub-steps.
    /// </summary>
    private class StartStep : FrontViewExperimentStep
    {
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);

            AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE);
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            _view.SetToggleButtonsVisibility(true);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetTimePeriodHUDVisibility(true);
            _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
            _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
            _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            _view.InitializeCurrentPeriodType();
            _mainCard.UpdateCardObjectsRepresentation();
            AdjustMinMaxScalingForMainCard(0.14f);
            // Only the first two input flags are passed at start; the second sub-step narrows
            // inputs with the seven-flag overload.
            SetAllInputs(true,true);
            _view.EnableToggleButtonsInputs(true);

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen());
            });

            // Second sub-step: long and close-button transactions are allowed and shorts are not.
            // The edit condition always returns false, so editing is blocked.
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                SetAllInputs(true,true,false,false,true,false,false);
                var transactionSettings = TransactionSecuritySettings.DefaultTransactionSecuritySettings
                                                                     .SetAllowLongTransaction(true)
                                                                     .SetAllowShortTransaction(false)
                                                                     .SetAllowCloseButtonTransaction(true)
                                                                     .SetAllowConfirmWithoutInvesting(true)
                                                                     .SetTransactionEditConditionFunc(() => false);
                SetTransactionEnabled(transactionSettings);
                // Attached only when this sub-step runs; the detach in
                // DisableAllInteractionsAndTimers is a harmless no-op if it never ran.
                _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
            });

            StartSubSteps(p_duration: 1f);
        }

        /// <summary>
        /// In this step the base shutdown runs first and the hold-finger handler is detached
        /// afterwards.
        /// </summary>
        protected override void DisableAllInteractionsAndTimers()
        {
            base.DisableAllInteractionsAndTimers();
            _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
        }

        /// <summary>
        /// Base Finish runs before DisableAllInteractionsAndTimers, so the handler removal happens
        /// on every Finish.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            DisableAllInteractionsAndTimers();
        }

        /// <summary>
        /// Shows the yellow hint again without auto-increment before the base closes the card.
        /// </summary>
        protected override void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
        {
            ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
            base.HandleFinishCloseInfoCard(p_cardType);
        }

        protected override StepType GetNextStep()
        {
            return StepType.SANDBOX_CREATE_GROUPS;
        }

        public override StepType GetStepType()
        {
            return StepType.START;
        }

        protected override void OnFinishedAllSubSteps()
        {
            HideAllHints();
        }
    }

    /// <summary>
    /// Runs four hint sub-steps. Only the third enables combined group creation and listens for
    /// handle releases, and the step advances once both quantiles equal 2.
    /// </summary>
    private class SandboxStep : SandboxViewExperimentStep
    {
        /// <summary>
        /// Last quantile values passed to OnGroupHandlesUpdated; zero until the first release.
        /// </summary>
        private int _primaryQuantileValue;
        private int _secondaryQuantileValue;
        
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            
            _canvas.ShowDateTimeText(false);
            _createGroupStateInstance?.ResetQuantiles();

            _hintOffset = 2;
            
            // First sub-step shows the group handlers with creation set to NONE; no release
            // handler is attached yet.
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen());
                
                _createGroupStateInstance?.ShowGroupHandlers();
                _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.NONE);
            });

            AddSubStep(() =>
            {
                // Second sub-step only overrides the green hint's width and vertical position. It
                // changes no inputs.
                ShowHint(HintSettings.DefaultHintGreen().SetWidth(900f).SetPosY(0.25f));
            });

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());

                _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.COMBINED);
                
                // Removing before adding keeps at most one subscription, even if this sub-step
                // runs more than once, because -= on a handler that is not attached does nothing.
                _createGroupStateInstance.onReleaseHandles -= OnGroupHandlesUpdated;
                _createGroupStateInstance.onReleaseHandles += OnGroupHandlesUpdated;
            });
            
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
            });

            StartSubSteps(p_duration: 0f);
        }
            
        protected override StepType GetNextStep()
        {
            return StepType.SELECT_EQUITIES;
        }
        

        /// <summary>
        /// Detaches both handlers; either may already be gone, which is fine for C# events.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
            _createGroupStateInstance.onReleaseHandles -= OnGroupHandlesUpdated;
        }
        
        /// <summary>
        /// Requires both quantiles to be 2: (2,2) advances, while (2,1) or (1,2) only updates the
        /// fields. The recheck inside OnSafe blocks the advance if a later release changed the
        /// values before the callback runs. On success the handler unsubscribes, so NextSubstep is
        /// called at most once per subscription.
        /// </summary>
        private void OnGroupHandlesUpdated(int p_primaryQuantile, int p_secondaryQuantile)
        {
            _primaryQuantileValue = p_primaryQuantile;
            _secondaryQuantileValue = p_secondaryQuantile;
        
            if (_primaryQuantileValue == 2 && _secondaryQuantileValue == 2)
            {
                OnSafe(() =>
                {
                    if (_primaryQuantileValue == 2 && _secondaryQuantileValue == 2)
                    {
                        _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.NONE);
                        _createGroupStateInstance.onReleaseHandles -= OnGroupHandlesUpdated;
                        HideAllHints();
                        NextSubstep();
                    }
                });
            }
        }

        public override StepType GetStepType()
        {
            return StepType.SANDBOX_CREATE_GROUPS;
        }
    }

    /// <summary>
    /// Adds four hint sub-steps after the base start. The second enables long and close-button
    /// transactions with an edit condition that always returns true, and records its hint as the
    /// popup hint. The last records its hint as the open-position hint.
    /// </summary>
    private class InvestGroupsStep : ExperimentStrategy.InvestGroupsStep
    {
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            _hintOffset = 6;

            AddSubStep(() => { ShowHint(HintSettings.DefaultHintGreen()); });

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                // Captured right after ShowHint, so it holds whatever ShowHint left in
                // _currentHintId.
                _openPopupHintID = _currentHintId;
                SetAllInputs(true,true,false,false,true,false,false);
                var transactionSettings = TransactionSecuritySettings.DefaultTransactionSecuritySettings
                    .SetAllowLongTransaction(true)
                    .SetAllowShortTransaction(false)
                    .SetAllowCloseButtonTransaction(true)
                    .SetAllowConfirmWithoutInvesting(true)
                    .SetTransactionEditConditionFunc(() => true);
                SetTransactionEnabled(transactionSettings);
            });

            AddSubStep(() => { ShowHint(HintSettings.DefaultHintGreenBottom()); });
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellowBottom());
                // Captured the same way, for the bottom yellow hint.
                _openPositionHintID = _currentHintId;
            });

            StartSubSteps();
        }
    }

    /// <summary>
    /// Trading step built with the one-argument base constructor. It does not override
    /// OnStartPlayingTimeline, so timeline start is left entirely to the base.
    /// </summary>
    private class ADHOCTradingStep : ExperimentStrategy.ADHOCTradingStep
    {
        public ADHOCTradingStep(int p_hintOffset) : base(p_hintOffset) { }

        /// <summary>
        /// Expression-bodied, so the settings chain is rebuilt on each read. Long transactions are
        /// left at the default settings' value.
        /// </summary>
        protected override TransactionSecuritySettings _transactionSettings =>
            TransactionSecuritySettings.DefaultTransactionSecuritySettings
                .SetAllowShortTransaction(false)
                .SetAllowCloseButtonTransaction(true)
                .SetAllowConfirmWithoutInvesting(true);

        /// <summary>
        /// Uses BasicStart rather than base.Start, then adds the transaction playback sub-step and
        /// the final hint.
        /// </summary>
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            BasicStart(p_strategy,p_view,p_args);
            
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
                TransactionPlaySubstep();
            });
            
            AddSubStep(SubstepFinalHint);
            
            StartSubSteps();
        }

        /// <summary>
        /// Hides hints, lets the base handle the open card, and then disables the confirm button
        /// only when the current card is a PredefinedSecurityInfoCard; otherwise the as-cast gives
        /// null and nothing happens.
        /// </summary>
        protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
        {
            HideAllHints();
            base.HandleFinishedOpenInfoCard(p_cardType);
            (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.EnableConfirmButton(false);
        }
    }
    #endregion View Strategy Steps
}
