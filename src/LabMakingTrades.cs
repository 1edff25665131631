/*
 * Defines a guided trading lab as steps keyed by StepType. START runs StartStep, whose next step
 * is FRONTVIEW_FINISHED_TRADING, a ClosePositionStep chained to FRONTVIEW_TRADING_STOPPED, which
 * runs TapPortfolioStep; END runs EndExperimentStep. Each step queues hint sub-steps with
 * AddSubStep and starts them with StartSubSteps. View event handlers call NextSubstep to move on
 * once the player does the expected action. The integers passed to the constructors are hint
 * offsets.
 */
using UnityEngine;
using Beltato;
using UnityEngine.Events;
using Albeza;
using static Beltato.ExperimentStrategy;
using static Beltato.Strategy;

public class LabMakingTrades : LabExperimentBase
{
    private bool _openedCardFirstTime = false;

    protected override void InitializeSteps()
    {
        // Entries are lambdas, so each call builds a new step instance.
        _dictSteps.Add(Strategy.StepType.START, () => new StartStep(0));
        _dictSteps.Add(Strategy.StepType.FRONTVIEW_FINISHED_TRADING, () => new ClosePositionStep(11).SetNextStep(Strategy.StepType.FRONTVIEW_TRADING_STOPPED));
        _dictSteps.Add(Strategy.StepType.FRONTVIEW_TRADING_STOPPED, () => new TapPortfolioStep(7));
        _dictSteps.Add(Strategy.StepType.END, () => new EndExperimentStep(10));
    }

    private class StartStep : ExperimentStrategy.ADHOCTradingStep
    {
        private string _cusipForFirstInfoCard = "921937835";

        public StartStep(int p_hintOffset) : base(p_hintOffset)
        {
        }

        /// <summary>
        /// Sets up the analysis phase. It plays background audio, hides the canvas state and toggle
        /// buttons, selects the analysis period, deactivates trading, shows a Play button that is
        /// disabled and makes every security transparent. It then queues six sub-steps.
        /// </summary>
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            BasicStart(p_strategy, p_view, p_args);

            AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE, 0);

            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            _view.SetToggleButtonsVisibility(false);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);

            _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
            _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
            _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);

            AdjustMinMaxScalingForMainCard(0.14f);

            _securities.ForEach((x) => x.SetAlpha(0f));

            _view.InitializeCurrentPeriodType(false);
            _mainCard.UpdateCardObjectsRepresentation();
            _view.EnableToggleButtonsInputs(true);
            SetAllInputs(true, true, false, false, false, false, false);
            
            AddSubStep(() => { ShowHint(ViewStrategyStep.HintSettings.DefaultHintGreen()); });
            AddSubStep(() =>
            {
                ClearViewTaps();
                ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellow());
                // Same as the first SetAllInputs call except that the fifth flag is now true.
                SetAllInputs(true, true, false, false, true, false, false);
                // Each handler is removed before it is added, so running this sub-step again does
                // not subscribe it twice.
                _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
                _view.onTapMainCardBusinessObject += HandleTapBusinessObject;
                _view.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
                _view.onFinishedOpenInfoCard += HandleOnFinishedOpenInfoCard;

                _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
                _view.onFinishedCloseInfoCard += HandleInfoCardClose;

                _view.onStartCloseInfoCard -= (HandleStartCloseInfoCard);
                _view.onStartCloseInfoCard += (HandleStartCloseInfoCard);
                
                _view.onLongTilesChanged -= HandleTilesChanged;
                _view.onLongTilesChanged += HandleTilesChanged;
            });
            AddSubStep(() => { ShowHint(ViewStrategyStep.HintSettings.DefaultHintGreenBottom()); });
            AddSubStep(() =>
            {
                ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellowBottom());
                // Lets the player use the open info card but disables its confirm button and
                // restriction triggers, and points a circle hint at the long grid.
                _view?.GetCurrentInfoCard().EnableInputs(true, true);
                (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.DisableConfirmButton();
                (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.DeactivateRestrictionTriggers();
                ShowCircleHintForGrid(DirectionType.LONG);
            });
            AddSubStep(() =>
            {
                HideAllHints();
                ShowHint(ViewStrategyStep.HintSettings.DefaultHintGreen());
            });
            // Last sub-step. It drops the info-card and tile handlers, including
            // HandleFinishOpenInfoCard, which HandleInfoCardClose may have subscribed. It then
            // enables transactions with long allowed, short blocked, the close button allowed and
            // confirming without investing allowed.
            AddSubStep(() =>
            {
                SetAllInputs(true, true, false, false, true, false, false);
                _view.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
                _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
                _view.onLongTilesChanged -= HandleTilesChanged;
                _view.onFinishedOpenInfoCard -= HandleFinishOpenInfoCard;

                ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellow());
                TransactionPlaySubstep();
                var transactionSettings = ExperimentStrategy.FrontViewExperimentStep.TransactionSecuritySettings
                    .DefaultTransactionSecuritySettings.SetAllowLongTransaction(true).SetAllowShortTransaction(false)
                    .SetAllowCloseButtonTransaction(true)
                    .SetAllowConfirmWithoutInvesting(true);
                SetTransactionEnabled(transactionSettings);
            });
            StartSubSteps(null, 1f);
        }

        /// <summary>
        /// Reacts only to security taps. It opens that security's card with the short grid hidden,
        /// matching the long-only transaction settings applied later.
        /// </summary>
        protected void HandleTapBusinessObject(BusinessObject p_businessObject)
        {
            if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
            {
                HideAllHints();
                OpenInfoCardForBusinessObject(p_businessObject, true);
                (_view.GetCurrentInfoCard() as SecurityInfoCard)?.SetShortGridVisibility(false);
                (_view.GetCurrentInfoCard() as SecurityInfoCard)?.ActivateRestrictionTriggers(true, true);
            }
        }

        /// <summary>
        /// Advances only when _currentAction is 1, but hides hints on every card opening.
        /// </summary>
        protected void HandleOnFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
        {
            if (_currentAction == 1)
            {
                _view?.SetInfoCardInput(false, true);
                NextSubstep();
            }

            HideAllHints();
        }

        /// <summary>
        /// Any change in owned long tiles removes the circle hint. While hint 3 is current, the
        /// yellow bottom hint is shown again.
        /// </summary>
        protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
        {
            HideCircleHint();
            if (_currentHintId == 3)
            {
                HideAllHints();
                ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellowBottom());
            }
        }


        /// <summary>
        /// Before playback starts, a card opening resets the hint to id 2 and turns off the
        /// predefined card's confirm button and restriction triggers before the base handling runs.
        /// </summary>
        protected override void HandleFinishOpenInfoCard(InfoCard.InfoCardType p_infoCardType)
        {
            if (!_isPlaybackStarted)
            {
                HideAllHints();
                _currentHintId = 2;
                ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellowBottom());
                (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.EnableConfirmButton(false);
                (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.DeactivateRestrictionTriggers(true, false);
            }

            base.HandleFinishOpenInfoCard(p_infoCardType);
        }

        /// <summary>
        /// Does nothing once playback has started. Otherwise it picks hint id 5 when
        /// _allowPlayConditional allows play, or 0 when it does not, and shows the yellow hint.
        /// </summary>
        protected override void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
        {
            if (_isPlaybackStarted)
            {
                return;
            }

            if (_allowPlayConditional())
            {
                _currentHintId = 5;
            }
            else
            {
                _currentHintId = 0;
            }

            HideAllHints();
            ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellow());
        }

        /// <summary>
        /// Unsubscribes itself, so only the first start of a card close hides the circle hint.
        /// </summary>
        protected override void HandleStartCloseInfoCard(InfoCard.InfoCardType p_cardType)
        {
            HideCircleHint();
            _view.onStartCloseInfoCard -= (HandleStartCloseInfoCard);
        }

        /// <summary>
        /// One-shot: unsubscribes before advancing so a second tap cannot skip a sub-step.
        /// </summary>
        protected void HandleOnTapView()
        {
            _view.UnSubscribeOnTap(HandleOnTapView);
            NextSubstep();
        }

        /// <summary>
        /// Unsubscribes first so a close handled here is not handled twice. If the main card holds
        /// at least one position, it sets hint 4 and, after 0.25, runs the base close and advances.
        /// Otherwise it runs the base close, sets hint 1 and resubscribes so the player can try
        /// another security. That path subscribes HandleFinishOpenInfoCard, not
        /// HandleOnFinishedOpenInfoCard.
        /// </summary>
        protected void HandleInfoCardClose(InfoCard.InfoCardType p_infoCardType)
        {
            _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
            _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
            _view.onFinishedOpenInfoCard -= HandleFinishOpenInfoCard;

            _view.EnablePeriodSliderBarInputs(false, true);

            if (_mainCard.GetCardData(true).GetListBusinessObjectDataForType<PositionSerializedData>(BusinessObject.BusinessObjectType.POSITION).Count > 0)
            {
                _currentHintId = 4;
                DelayActionSafe(() =>
                {
                    base.HandleCloseInfoCard(p_infoCardType);
                    NextSubstep();
                }, 0.25f);
                
            }
            else
            {
                base.HandleCloseInfoCard(p_infoCardType);

                HideAllHints();
                _currentHintId = 1;
                _view.onFinishedCloseInfoCard += HandleInfoCardClose;
                _view.onTapMainCardBusinessObject += HandleTapBusinessObject;
                _view.onFinishedOpenInfoCard += HandleFinishOpenInfoCard;
            }
        }

        /// <summary>
        /// Removes the tap, card-open, card-close and tile handlers this step adds, so they stop
        /// reacting after the step ends.
        /// </summary>
        protected override void DisableAllInteractionsAndTimers()
        {
            base.DisableAllInteractionsAndTimers();
            _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
            _view.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
            _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
            _view.onFinishedOpenInfoCard -= HandleFinishOpenInfoCard;
            _view.onLongTilesChanged -= HandleTilesChanged;
            _view.UnSubscribeOnTap(HandleOnTapView);

            ClearViewTaps();
        }

        /// <summary>
        /// The base Finish runs first, then this step's subscriptions are removed.
        /// </summary>
        public override void Finish()
        {
            base.Finish();
            DisableAllInteractionsAndTimers();
        }

        public override StepType GetStepType()
        {
            return StepType.START;
        }

        /// <summary>
        /// InitializeSteps maps this value to a ClosePositionStep.
        /// </summary>
        protected override StepType GetNextStep()
        {
            return StepType.FRONTVIEW_FINISHED_TRADING;
        }
    }

    /// <summary>
    /// Guides the player to open and close the portfolio card. The first sub-step enables
    /// transactions with an edit condition that always returns false.
    /// </summary>
    private class TapPortfolioStep : ExperimentStrategy.ADHOCTradingStep
    {
        public TapPortfolioStep(int p_hintOffset) : base(p_hintOffset)
        {
        }

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            BasicStart(p_strategy, p_view, p_args);

            AddSubStep(() =>
            {
                SetTransactionEnabled(ExperimentStrategy.FrontViewExperimentStep.TransactionSecuritySettings
                    .DefaultTransactionSecuritySettings.SetTransactionEditConditionFunc(() => false));
                ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellow());
            });
            AddSubStep(() => { ShowHint(ViewStrategyStep.HintSettings.DefaultHintGreenBottom()); });
            AddSubStep(() =>
            {
                ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellowBottom());
                _view?.SetInfoCardInput(true, true);
            });
            // Unlike StartStep, which passes 1f, this passes 0f to StartSubSteps.
            StartSubSteps(null, 0f);
        }

        protected override void HandleTapOnBusinessObject(BusinessObject p_businessObject)
        {
            HideAllHints();
            base.HandleTapOnBusinessObject(p_businessObject);
        }

        /// <summary>
        /// Only the portfolio card advances the guide; other cards just hide the hints.
        /// </summary>
        protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_infoCardType)
        {
            HideAllHints();
            base.HandleFinishedOpenInfoCard(p_infoCardType);
            if (p_infoCardType == InfoCard.InfoCardType.PORTFOLIO_INFO)
            {
                NextSubstep();
            }
        }

        /// <summary>
        /// Closing the portfolio card advances. Closing any other card shows the yellow hint again
        /// with AutoIncrementOnShow(false).
        /// </summary>
        protected override void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
        {
            if (p_cardType == InfoCard.InfoCardType.PORTFOLIO_INFO)
            {
                HideAllHints();
                NextSubstep();
            }
            else
            {
                ShowHint(ViewStrategyStep.HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
            }
        }
    }
}
