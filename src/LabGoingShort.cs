/*
 * Sets up a short-selling lab whose first step runs the front view with long transactions
 * disabled, guides the user through hints to open a position from an info card, then hands over to
 * a close-position step. The registered factories chain FRONTVIEW_FINISHED_TRADING into
 * GRAPH_WAITING_FOR_SWIPE through SetNextStep, and the registry also holds a time perspective step
 * and a graph step. The start step's sub steps advance from info-card callbacks that check
 * _currentAction and whether the main card holds a position. The local graph step waits for its
 * graph to finish showing before running its hint and Done button sub steps.
 */
using UnityEngine;
using Beltato;

public class LabGoingShort : LabExperimentBase
{
    protected override void InitializeSteps()
    {
        _dictSteps.Add(Beltato.Strategy.StepType.START, () => new StartStep(0));
        _dictSteps.Add(Beltato.Strategy.StepType.FRONTVIEW_FINISHED_TRADING, () => new Beltato.ClosePositionStep(8).SetNextStep(Beltato.Strategy.StepType.GRAPH_WAITING_FOR_SWIPE));
        _dictSteps.Add(Beltato.Strategy.StepType.GRAPH_WAITING_FOR_SWIPE, () => new Beltato.Experiments.Steps.GraphViewSwipeAnimationStep(5));
        _dictSteps.Add(Beltato.Strategy.StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH, () => new Beltato.ExperimentStrategy.TimePerspectiveViewExperimentStep());
        _dictSteps.Add(Beltato.Strategy.StepType.GRAPH, () => new GraphViewExperimentStep());
    }

    /// <summary>
    /// Front-view trading step with hint offset 0 and a null base condition; it hides the
    /// securities, plays background audio and gets long transactions turned off through
    /// _transactionSettings.
    /// </summary>
    class StartStep : Beltato.ExperimentStrategy.ADHOCTradingStep
    {
        protected override TransactionSecuritySettings _transactionSettings
        {
            get
            {
                var l_settings = TransactionSecuritySettings.DefaultTransactionSecuritySettings
                    .SetAllowLongTransaction(false);
                return l_settings;
            }
        }

        /// <summary>
        /// Cleared only after the SHORT circle hint has been shown, so that hint appears at most
        /// once per step instance.
        /// </summary>
        private bool _firstOpenInfoCard = true;

        public StartStep(int p_hintOffset) : base(p_hintOffset, null)
        {
        }

        public override void Start(Beltato.Strategy p_strategy, Beltato.View p_view, params object[] p_args)
        {
            BasicStart(p_strategy, p_view, p_args);
            Beltato.AudioManager.instance.PlayBackground("momentum", true);
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            _view.SetToggleButtonsVisibility(true);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetTimePeriodHUDVisibility(true);
            _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
            _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
            _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            _securities.ForEach(x => x.SetAlpha(0f));
            _view.InitializeCurrentPeriodType(false);
            _mainCard.UpdateCardObjectsRepresentation();
            AdjustMinMaxScalingForMainCard(0.14f);
            SetAllInputs();
            _view.EnableToggleButtonsInputs(true);

            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen().SetWidth(900));
            });
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                SetAllInputs(p_frontView: true, p_cardBusinessObjects: true);
                TransactionPlaySubstep();
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellowBottom());
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintYellow());
                // Transactions are disabled and then re-enabled, so the last sub step runs with
                // _transactionSettings, where long transactions are turned off.
                SetTransactionDisabled();
                SetTransactionEnabled(_transactionSettings);
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
            StartSubSteps(null, 1f);
        }

        /// <summary>
        /// The second if is the body of the first, so the circle hint needs both _firstOpenInfoCard
        /// and a card other than PORTFOLIO_INFO; opening the portfolio card first does not use up
        /// the one-time hint.
        /// </summary>
        protected override void HandleFinishOpenInfoCard(Beltato.InfoCard.InfoCardType p_infoCardType)
        {
            base.HandleFinishOpenInfoCard(p_infoCardType);
            if (_firstOpenInfoCard)
            if (p_infoCardType != Beltato.InfoCard.InfoCardType.PORTFOLIO_INFO)
            {
                ShowCircleHintForGrid(DirectionType.SHORT);
                _firstOpenInfoCard = false;
            }
        }

        /// <summary>
        /// Any change in owned tiles, or the start of closing an info card, removes the circle
        /// hint.
        /// </summary>
        protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
        {
            base.HandleTilesChanged(p_currentOwnedTiles, p_previousOwnedTiles);
            HideCircleHint();
        }
        protected override void HandleStartCloseInfoCard(Beltato.InfoCard.InfoCardType p_cardType)
        {
            base.HandleStartCloseInfoCard(p_cardType);
            HideCircleHint();
        }
        protected override void OnFinishedCloseInfoCard()
        {
            var l_positions = _mainCard.GetBusinessObjectListByType<Beltato.Position>(Beltato.BusinessObject.BusinessObjectType.POSITION);
            // A null list counts as no position, so the step advances only when the current action
            // is GOT_TO_INO_CARD and at least one position exists; hints are hidden either way.
            bool l_positionOpened = l_positions != null && l_positions.Count > 0;
            HideAllHints();
            if (_currentAction == (int)InfoCardAction.GOT_TO_INO_CARD && l_positionOpened)
            {
                NextSubstep();
            }
        }

        protected override void OnStartPlayingTimeline()
        {
            AddHintAtInterval(0.5f, 1f);
            base.OnStartPlayingTimeline();
        }

        protected override void OpenInfoCardForBusinessObject(Beltato.BusinessObject p_businessObject, bool p_editMode)
        {
            base.OpenInfoCardForBusinessObject(p_businessObject, p_editMode);
            HideAllHints();
            // Hints are hidden on every open; the step advances only when the current action is
            // CLOSE_INFO_CARD and the card is for an object other than the portfolio.
            if (_currentAction == (int)InfoCardAction.CLOSE_INFO_CARD &&
                p_businessObject.GetBusinessObjectType() != Beltato.BusinessObject.BusinessObjectType.PORTFOLIO)
            {
                NextSubstep();
            }
        }

        protected override void DisableAllInteractionsAndTimers()
        {
            base.DisableAllInteractionsAndTimers();
            // Removes this step's handler from onShortTilesChanged and clears view taps; Finish
            // calls this method after base.Finish.
            _view.onShortTilesChanged -= HandleTilesChanged;
            ClearViewTaps();
        }

        protected override void OnFinishedAllSubSteps()
        {
            HideAllHints();
            base.OnFinishedAllSubSteps();
        }

        public override void Finish()
        {
            base.Finish();
            DisableAllInteractionsAndTimers();
        }

        public override Beltato.Strategy.StepType GetStepType()
        {
            return Beltato.Strategy.StepType.START;
        }

        protected override Beltato.Strategy.StepType GetNextStep()
        {
            return Beltato.Strategy.StepType.FRONTVIEW_FINISHED_TRADING;
        }
    }

    /// <summary>
    /// Graph step built with base argument 6. Start only queues the sub steps and
    /// HandleFinishShowGraph starts them, so the hint and the Done button wait until the graph has
    /// been shown.
    /// </summary>
    class GraphViewExperimentStep : Beltato.ExperimentStrategy.GraphViewExperimentStep
    {
        public GraphViewExperimentStep() : base(6)
        {
        }
        public override void Start(Beltato.Strategy p_strategy, Beltato.View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view);
            // Inputs stay off for the whole step; the second sub step only shows the Done button.
            _view.EnableInputs(false);
            AddSubStep(() =>
            {
                ShowHint(HintSettings.DefaultHintGreen().SetPos(new Vector2(0.5f, 0.47f)).SetWidth(980f));
            });
            AddSubStep(() =>
            {
                OnShowDoneButton();
            }, (Beltato.ExperimentStrategy.SubstepSetting)null);
        }

        protected override void HandleFinishShowGraph()
        {
            StartSubSteps(null, 0f);
        }
    }
}
