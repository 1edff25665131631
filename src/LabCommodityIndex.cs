/*
 * Defines a lab experiment as a fixed chain of guided steps, each registered under a step type
 * together with a factory that builds it. Each step's Start calls its base or BasicStart, adds
 * hint sub-steps with AddSubStep, and then launches them with StartSubSteps; later sub-steps
 * narrow inputs or enable transactions. The start step sets up the front view with the analysis
 * period selected. The sandbox step waits until the two group-handle quantiles add up to one. The
 * invest and trading steps add their own hint sequences. Handlers that a sub-step attaches to view
 * or sandbox events are detached in Finish.
 */
using static Beltato.ExperimentStrategy;
using static Beltato.Strategy;
using Beltato;
using Albeza;

public class LabCommodityIndex : LabExperimentBase
{
    /// <summary>
    /// Stores a factory lambda for each step type rather than an instance, so a step object exists
    /// only once its lambda is invoked. The overridden GetNextStep methods link START to
    /// SANDBOX_CREATE_GROUPS and then to SELECT_EQUITIES. The trading step's constructor argument
    /// is its hint offset.
    /// </summary>
    protected override void InitializeSteps()
    {
        _dictSteps.Add(StepType.START,              () => new StartStep());
        _dictSteps.Add(StepType.SANDBOX_CREATE_GROUPS, () => new SandboxStep());
        _dictSteps.Add(StepType.SELECT_EQUITIES, () => new InvestGroupsStep());
        _dictSteps.Add(StepType.FRONTVIEW_PLAYBACK, () => new ADHOCTradingStep(11));
        _dictSteps.Add(StepType.END,                () => new EndExperimentStep(13));
    }

    #region STEPS

    /// <summary>
    /// Resets the front view to a starting state: the analysis period is selected, trading is
    /// deactivated, and the playback button is visible but disabled. It then runs two hint
    /// sub-steps.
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
            // All inputs are enabled here before any hint appears; the second sub-step narrows
            // them with the seven-flag overload.
            SetAllInputs(true);
            _view.EnableToggleButtonsInputs(true);

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen());
            });

            // Second sub-step: allows long and close-button transactions but not short ones, and
            // sets confirm-without-investing. Its edit-condition lambda always returns false, so
            // editing is never permitted in this step.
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
                // The hold-finger handler is attached only when this sub-step runs.
                // DisableAllInteractionsAndTimers detaches it, and removing a handler that was
                // never added is a no-op in C#, so finishing before this point does nothing extra.
                _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
            });

            StartSubSteps(p_duration: 1f);
        }

        /// <summary>
        /// Detaches this step's hold-finger handler before the base shutdown runs.
        /// </summary>
        protected override void DisableAllInteractionsAndTimers()
        {
            _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
            base.DisableAllInteractionsAndTimers();
        }

        /// <summary>
        /// Runs base Finish first and then this class's DisableAllInteractionsAndTimers, so the
        /// hold-finger handler is removed whether or not the base already triggered that method.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            DisableAllInteractionsAndTimers();
        }

        /// <summary>
        /// Shows the yellow hint again with AutoIncrementOnShow(false) before handing the closed
        /// card to the base handler.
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
    /// Shows the group handles, enables combined group creation, and waits for a handle release
    /// whose two quantiles sum to one. It then locks group creation and moves to the next hint.
    /// </summary>
    private class SandboxStep : SandboxViewExperimentStep
    {
        /// <summary>
        /// Latest quantile values reported by onReleaseHandles. They start at zero and are
        /// overwritten on every release.
        /// </summary>
        private int _primaryQuantileValue;
        private int _secondaryQuantileValue;
        
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            
            _canvas.ShowDateTimeText(false);

            _hintOffset = 2;

            // Quantiles are reset before the first sub-step subscribes to handle releases.
            _createGroupStateInstance?.ResetQuantiles();

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());

                _createGroupStateInstance?.ShowGroupHandlers();
                _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.NONE);
                _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.COMBINED);
                
                // This is a plain +=. Both Finish and the success path in OnGroupHandlesUpdated
                // use -=, and a second -= on an already removed handler does nothing.
                _createGroupStateInstance.onReleaseHandles += OnGroupHandlesUpdated;
            });

            AddSubStep(() => { ShowHint(HintSettings.DefaultHintGreen()); });

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
            });

            StartSubSteps(p_duration: 0f);
        }

        public override void Finish()
        {
            base.Finish();
            _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
            _createGroupStateInstance.onReleaseHandles -= OnGroupHandlesUpdated;
        }

        /// <summary>
        /// True only when the two values add up to exactly one. For example, 1 and 0 or 0 and 1
        /// pass, while 1 and 1 (sum 2) or 0 and 0 (sum 0) fail.
        /// </summary>
        protected bool GroupCheck()
        {
            return _primaryQuantileValue + _secondaryQuantileValue == 1;
        }

        /// <summary>
        /// Runs on every handle release. It stores both values and, if the check passes, hands the
        /// advance to OnSafe. The check is repeated inside the callback, so a later release that
        /// changed the fields before the callback runs stops the advance. On success the handler
        /// unsubscribes itself, which keeps NextSubstep from being reached again by further
        /// releases.
        /// </summary>
        private void OnGroupHandlesUpdated(int p_primaryQuantile, int p_secondaryQuantile)
        {
            _primaryQuantileValue = p_primaryQuantile;
            _secondaryQuantileValue = p_secondaryQuantile;
            
            if (GroupCheck())
            {
                OnSafe(() =>
                {
                    if (GroupCheck())
                    {
                        _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.NONE);
                        _createGroupStateInstance.onReleaseHandles -= OnGroupHandlesUpdated;
                        HideAllHints();
                        NextSubstep();
                    }
                });
                
            }
        }
            
        protected override StepType GetNextStep()
        {
            return StepType.SELECT_EQUITIES;
        }

        public override StepType GetStepType()
        {
            return StepType.SANDBOX_CREATE_GROUPS;
        }
    }

    /// <summary>
    /// Adds five hint sub-steps after the base start. The third enables long and close-button
    /// transactions whose edit condition always returns true, unlike the start step, and records
    /// its hint as the popup hint. The fifth records its hint as the open-position hint.
    /// </summary>
    private class InvestGroupsStep : ExperimentStrategy.InvestGroupsStep
    {
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            // Set after base.Start but before any sub-step is added or started.
            _hintOffset = 5;

            AddSubStep(() => { ShowHint(HintSettings.DefaultHintGreen()); });

            AddSubStep(() => { ShowHint(HintSettings.DefaultHintGreen()); });

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                // Read right after ShowHint, so the stored ID is whatever ShowHint left in
                // _currentHintId for this yellow hint.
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
                _openPositionHintID = _currentHintId;
            });

            StartSubSteps();
        }
    }
    
    /// <summary>
    /// Playback trading step. The constructor passes the base a condition that always returns true.
    /// Long transactions are not set in the override, so they keep the default settings' value.
    /// </summary>
    private class ADHOCTradingStep : ExperimentStrategy.ADHOCTradingStep
    {
        /// <summary>
        /// This property is expression-bodied, so the builder chain is evaluated again on every
        /// read.
        /// </summary>
        protected override TransactionSecuritySettings _transactionSettings =>
            TransactionSecuritySettings.DefaultTransactionSecuritySettings
                .SetAllowShortTransaction(false)
                .SetAllowCloseButtonTransaction(true)
                .SetAllowConfirmWithoutInvesting(true);

        public ADHOCTradingStep(int p_hintOffset) : base(p_hintOffset, () => true)
        {
        }

        /// <summary>
        /// Uses BasicStart instead of base.Start and then adds exactly two sub-steps: transaction
        /// playback under a yellow hint that does not auto-increment, followed by the final hint.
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
        /// Schedules interval hints with 0.3, 1 and null before the base starts the timeline.
        /// </summary>
        protected override void OnStartPlayingTimeline()
        {
            AddHintAtInterval(0.3f, 1f, null);
            base.OnStartPlayingTimeline();
        }

        /// <summary>
        /// Hides all hints, lets the base handle the opened card, and then disables the confirm
        /// button if the current card is a PredefinedSecurityInfoCard. For any other card type the
        /// as-cast yields null and the call is skipped. Disabling comes after the base call so that
        /// it targets the card the base left current.
        /// </summary>
        protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
        {
            HideAllHints();
            base.HandleFinishedOpenInfoCard(p_cardType);
            (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.EnableConfirmButton(false);
        }
    }

    #endregion STEPS
}
