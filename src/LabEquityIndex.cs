/*
 * Builds a lab experiment whose steps come from factories registered per step type. Each lookup
 * through the base class's GetStepByType invokes the factory, so each lookup returns a new step
 * instance. Through their GetNextStep overrides, the steps chain START to SANDBOX_CREATE_GROUPS to
 * SELECT_EQUITIES. The front-view start step unlocks long-only transactions and waits for a hold
 * on the main card, and the sandbox step advances once the two quantile handles add up to one. The
 * invest step walks six hint sub steps, and the trading step plays the timeline with shorting
 * turned off.
 */
using UnityEngine;
using Beltato;

public class LabEquityIndex : LabExperimentBase
{
    /// <summary>
    /// Called from LabExperimentBase's constructor after _dictSteps has been created, so the
    /// dictionary already exists here; Dictionary.Add throws on a duplicate key, so each step type
    /// can be registered only once.
    /// </summary>
    protected override void InitializeSteps()
    {
        _dictSteps.Add(Beltato.Strategy.StepType.START, () => new StartStep());
        _dictSteps.Add(Beltato.Strategy.StepType.SANDBOX_CREATE_GROUPS, () => new SandboxStep());
        _dictSteps.Add(Beltato.Strategy.StepType.SELECT_EQUITIES, () => new InvestGroupsStep());
        // ADHOCTradingStep forwards 12 to its base as p_hintOffset, while SandboxStep and
        // InvestGroupsStep set _hintOffset inside Start instead (to 3 and 5).
        _dictSteps.Add(Beltato.Strategy.StepType.FRONTVIEW_PLAYBACK, () => new ADHOCTradingStep(12));
        _dictSteps.Add(Beltato.Strategy.StepType.END, () => new Beltato.ExperimentStrategy.EndExperimentStep(14));
    }

    /// <summary>
    /// Puts the front view into an analysis-only state, shows three hints and, on the last one,
    /// opens a limited set of inputs and transactions before handing over to the sandbox step.
    /// </summary>
    class StartStep : Beltato.ExperimentStrategy.FrontViewExperimentStep
    {
        public override void Start(Beltato.Strategy p_strategy, Beltato.View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            _view.SetToggleButtonsVisibility(true);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetTimePeriodHUDVisibility(true);
            // The analysis period starts selected and the trading period deactivated, and the
            // playback button shows the play image but is disabled.
            _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
            _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
            _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            _view.InitializeCurrentPeriodType(false);
            _mainCard.UpdateCardObjectsRepresentation();
            AdjustMinMaxScalingForMainCard(0.14f);
            // Inputs are first set with default arguments; the third sub step reopens specific
            // ones through named flags.
            SetAllInputs();
            _view.EnableToggleButtonsInputs(true);

            AddSubStep(() =>
            {
                // Only the first hint of this step turns on SetUseRegionInHint.
                ShowHint(HintSettings.DefaultHintGreen().SetUseRegionInHint(true));
            });
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen());
            });
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                // Inputs are limited to moving the card (whose hold leads to the sandbox), touching
                // its securities and confirming in the info card.
                SetAllInputs(p_cardinput: true, p_cardBusinessObjects: true, p_frontView: true);
                // Long transactions only, and the edit condition func always returns false; the
                // invest step uses the same chain with an edit condition that returns true.
                var l_settings = TransactionSecuritySettings.DefaultTransactionSecuritySettings
                    .SetAllowLongTransaction(true)
                    .SetAllowShortTransaction(false)
                    .SetAllowCloseButtonTransaction(true)
                    .SetAllowConfirmWithoutInvesting(true)
                    .SetTransactionEditConditionFunc(() => false);
                SetTransactionEnabled(l_settings);
                // Subscribed only in the third sub step and removed in
                // DisableAllInteractionsAndTimers, which Finish calls after base.Finish.
                _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
            StartSubSteps(null, 1f);
        }

        protected override void DisableAllInteractionsAndTimers()
        {
            base.DisableAllInteractionsAndTimers();
            _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
        }

        public override void Finish()
        {
            base.Finish();
            DisableAllInteractionsAndTimers();
        }

        protected override void HandleFinishCloseInfoCard(Beltato.InfoCard.InfoCardType p_cardType)
        {
            // The yellow hint is shown with auto-increment turned off before the base handler
            // runs.
            ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
            base.HandleFinishCloseInfoCard(p_cardType);
        }

        protected override Beltato.Strategy.StepType GetNextStep()
        {
            return Beltato.Strategy.StepType.SANDBOX_CREATE_GROUPS;
        }

        public override Beltato.Strategy.StepType GetStepType()
        {
            return Beltato.Strategy.StepType.START;
        }

        /// <summary>
        /// Overridden without calling the base implementation, so hiding hints is the only work
        /// done when all sub steps finish.
        /// </summary>
        protected override void OnFinishedAllSubSteps()
        {
            HideAllHints();
        }
    }

    /// <summary>
    /// Shows the group handlers, leaves COMBINED as the enabled handler and moves to its second sub
    /// step once the two released quantile values sum to one.
    /// </summary>
    class SandboxStep : Beltato.ExperimentStrategy.SandboxViewExperimentStep
    {
        /// <summary>
        /// These fields hold the last values reported by onReleaseHandles; both start at 0, so
        /// GroupCheck is false until the first release arrives.
        /// </summary>
        private int _primaryQuantileValue = 0;
        private int _secondaryQuantileValue = 0;

        public override void Start(Beltato.Strategy p_strategy, Beltato.View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            _canvas.ShowDateTimeText(false);

            // Quantiles are reset before any sub step is queued, so the handles start from the
            // reset state when the first sub step subscribes.
            _createGroupStateInstance?.ResetQuantiles();

            _hintOffset = 3;

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                _createGroupStateInstance?.ShowGroupHandlers();
                // GroupCreationEnable is called with NONE and then with COMBINED, so the last
                // state applied is COMBINED.
                _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.NONE);

                _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.COMBINED);


                _createGroupStateInstance.onReleaseHandles += OnGroupHandlesUpdated;
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                // This sub step is reached only through NextSubstep in OnGroupHandlesUpdated, so
                // the hold handler is wired only after a grouping has passed GroupCheck.
                _view.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
            StartSubSteps(null, 0f);
        }

        /// <summary>
        /// Removing a handler that was never added, or was already removed, has no effect on a C#
        /// event, so both removals can run whichever sub step was reached.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
            _createGroupStateInstance.onReleaseHandles -= OnGroupHandlesUpdated;
        }

        /// <summary>
        /// The int sum is converted and compared with 1.0f, so the check holds only when the values
        /// add up to exactly one: 1 and 0 or 0 and 1 pass, while 1 and 1 (sum 2) or 0 and 0 fail.
        /// </summary>
        protected bool GroupCheck()
        {
            return _primaryQuantileValue + _secondaryQuantileValue == 1.0f;
        }

        /// <summary>
        /// The reported values are stored first, so both checks below read them from the fields.
        /// </summary>
        private void OnGroupHandlesUpdated(int p_primaryQuantile, int p_secondaryQuantile)
        {
            _primaryQuantileValue = p_primaryQuantile;
            _secondaryQuantileValue = p_secondaryQuantile;

            if (GroupCheck())
            {
                OnSafe(() =>
                {
                    // The check is repeated inside the OnSafe callback and reads the fields when
                    // the callback runs, so if a later release has changed the values by then, the
                    // step does not advance on the earlier result.
                    if (GroupCheck())
                    {
                        _createGroupStateInstance?.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.NONE);
                        // Disabling the handlers and unsubscribing stops further releases from
                        // reaching this step before NextSubstep moves on to the hold sub step.
                        _createGroupStateInstance.onReleaseHandles -= OnGroupHandlesUpdated;

                        HideAllHints();

                        NextSubstep();
                    }
                });
            }
        }

        protected override Beltato.Strategy.StepType GetNextStep()
        {
            return Beltato.Strategy.StepType.SELECT_EQUITIES;
        }

        public override Beltato.Strategy.StepType GetStepType()
        {
            return Beltato.Strategy.StepType.SANDBOX_CREATE_GROUPS;
        }
    }

    /// <summary>
    /// Runs six hint sub steps, enables editable long-only transactions on the fourth, and records
    /// the ids of the fourth and sixth hints in base fields.
    /// </summary>
    class InvestGroupsStep : Beltato.ExperimentStrategy.InvestGroupsStep
    {
        public override void Start(Beltato.Strategy p_strategy, Beltato.View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            _hintOffset = 5;
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen());
            });
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen());
            });
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen());
            });
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                // Read right after ShowHint, so _currentHintId is this sub step's hint; the sixth
                // sub step captures _openPositionHintID the same way.
                _openPopupHintID = _currentHintId;
                SetAllInputs(p_frontView: true, p_cardBusinessObjects: true);
                var l_settings = TransactionSecuritySettings.DefaultTransactionSecuritySettings
                    .SetAllowLongTransaction(true)
                    .SetAllowShortTransaction(false)
                    .SetAllowCloseButtonTransaction(true)
                    .SetAllowConfirmWithoutInvesting(true)
                    .SetTransactionEditConditionFunc(() => true);
                SetTransactionEnabled(l_settings);
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreenBottom());
            });
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellowBottom());
                _openPositionHintID = _currentHintId;
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);

            StartSubSteps();
        }
    }

    /// <summary>
    /// Trading step whose hint offset comes from its constructor and whose base condition always
    /// returns true.
    /// </summary>
    class ADHOCTradingStep : Beltato.ExperimentStrategy.ADHOCTradingStep
    {
        public ADHOCTradingStep(int p_hintOffset) : base(p_hintOffset, () => true)
        {
        }

        /// <summary>
        /// A new settings object is built on each read; shorting is turned off, and long
        /// transactions are not set here.
        /// </summary>
        protected override TransactionSecuritySettings _transactionSettings
        {
            get
            {
                var l_settings = TransactionSecuritySettings.DefaultTransactionSecuritySettings
                    .SetAllowShortTransaction(false)
                    .SetAllowCloseButtonTransaction(true)
                    .SetAllowConfirmWithoutInvesting(true);
                return l_settings;
            }
        }
        public override void Start(Beltato.Strategy p_strategy, Beltato.View p_view, params object[] p_args)
        {
            // BasicStart is used in place of base.Start; the two sub steps are a play hint that
            // calls TransactionPlaySubstep, then SubstepFinalHint.
            BasicStart(p_strategy, p_view, p_args);
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
                TransactionPlaySubstep();
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
            AddSubStep(SubstepFinalHint);

            StartSubSteps(null, 0f);
        }

        protected override void OnStartPlayingTimeline()
        {
            // The interval hint is registered before the base playback handling, and
            // CancelDynamicScaling runs last, after the base handler.
            AddHintAtInterval(0.4f, 1f, null);
            base.OnStartPlayingTimeline();
            _view.CancelDynamicScaling();
        }

        protected override void HandleFinishedOpenInfoCard(Beltato.InfoCard.InfoCardType p_cardType)
        {
            HideAllHints();
            // After the base handler, the confirm button is disabled when the current info card is
            // a PredefinedSecurityInfoCard; for any other card the as cast gives null and the call
            // is skipped.
            base.HandleFinishedOpenInfoCard(p_cardType);
            (_view.GetCurrentInfoCard() as Beltato.PredefinedSecurityInfoCard)?.EnableConfirmButton(false);
        }
    }
}
