/*
 * Sets up an asset-location lab experiment with three steps: START, FRONTVIEW_PLAYBACK run by a
 * local ad hoc trading step, and END. START shows a green hint and then a yellow one that allows
 * long-only transactions. Closing an info card moves past it only when the portfolio has invested
 * all its cash and the main card holds exactly two positions. The ad hoc step uses the same test
 * to allow playback, adds timed hints when the timeline starts and turns off the confirm button on
 * predefined security cards.
 */
#region NameSpacesRegion

using Beltato;
using Beltato.Analytics;
using Beltato.Experiments.Steps;
using static Beltato.ExperimentStrategy;
using static Beltato.BusinessObject;
using static Beltato.Strategy;

#endregion

public class LabAssetLocation : LabExperimentBase
{
    /// <summary>
    /// The experiment always reports GENERAL render mode.
    /// </summary>
    public override ETFRenderMode etfMode { get { return ETFRenderMode.GENERAL; } }

    /// <summary>
    /// Registers factories rather than instances, so each step object is built only when that step
    /// is reached. The ADHOCTradingStep argument is its hint offset.
    /// </summary>
    protected override void InitializeSteps()
    {
        _dictSteps.Add(StepType.START, () => new StartStep());
        
        //Ad hoc Trading step
        _dictSteps.Add(StepType.FRONTVIEW_PLAYBACK, () => new ADHOCTradingStep(2));

        //End Experiment Step
        _dictSteps.Add(StepType.END, () => new EndExperimentStep(6));
    }




    #region internal classes

    /// <summary>
    /// START step: it sets up the front view and queues two substeps, a green hint and then a
    /// yellow hint with trading turned on.
    /// </summary>
    private class StartStep : FrontViewExperimentStep
    {
        #region fields

        private bool _isPlayingPeriodBar;
        private const float PERIOD_BAR_VALUE_TO_SHOW_HINT_1 = 0.3333f;
        private const float PERIOD_BAR_VALUE_TO_SHOW_HINT_2 = 0.6666f;
        private const float PERIOD_BAR_VALUE_TO_SHOW_HINT_3 = 1.0f;
        private float _currentPeriodBarValueToShowHint;

        #endregion

        #region publicMethods

        /// <summary>
        /// The base Start runs first, so _view, _canvas and _mainCard are ready before the canvas,
        /// card and input setup below uses them.
        /// </summary>
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);

            AudioManager.instance.PlayBackground("momentum");

            // Canvas Part
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);

            _view.SetToggleButtonsVisibility(true);

            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetTimePeriodHUDVisibility(true);

            // Analysis is selected and trading is deactivated, and the playback button shows the
            // play icon while its state is set to disabled.
            _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
            _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
            _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            //End Canvas Part

            // Card Part
            AdjustMinMaxScalingForMainCard(0.14f);
            // AdjustMinMaxScalingForMainCard runs before this, so the view is given the card's
            // adjusted minimum and maximum scaling.
            _view.InitializeCurrentPeriodType(false);
            _view.SetCardMinMaxScaling(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling());
            _mainCard.UpdateCardObjectsRepresentation();

            //End Card Part
            SetAllInputs(true, true, false, false, false,false, false);
            // Toggle-button input is turned on separately from the SetAllInputs flags set above.
            _view.EnableToggleButtonsInputs(true);

            //para acceder a la card
            AddSubStep(() =>
                                { 
                                    ShowHint(HintSettings.DefaultHintGreen());
                                });

            //Para hacer ad hoc
            AddSubStep(() =>
                               {
                                   // Second substep: it shows a wider yellow hint, turns on a
                                   // fifth input flag, allows long trades but not short ones, and
                                   // its edit condition always returns true.
                                   ShowHint(HintSettings.DefaultHintYellow().SetWidth(800));

                                   // Set Input
                                   SetAllInputs(true, true, false, false, true, false);

                                   // Do Transaction Settings
                                   var transactionSecuritySettings = TransactionSecuritySettings.DefaultTransactionSecuritySettings.
                                                                                                 SetAllowLongTransaction(true).
                                                                                                 SetAllowShortTransaction(false).
                                                                                                 SetAllowCloseButtonTransaction(true).
                                                                                                 SetAllowConfirmWithoutInvesting(true).
                                                                                                 SetTransactionEditConditionFunc(() => { return true; });
                                   SetTransactionEnabled(transactionSecuritySettings);
                                   // The main card's business-object colliders are turned on after
                                   // the transaction settings are applied.
                                   _mainCard.SetBusinessObjectCollidersEnabled(true);
                               });
            // The queued substeps start here with the green hint first.
            StartSubSteps(null, 1f);
        }

        /// <summary>
        /// Closing a card removes the circle hint first, so it does not stay over the board.
        /// </summary>
        protected override void HandleStartCloseInfoCard(InfoCard.InfoCardType type)
        {
            HideCircleHint();
            base.HandleStartCloseInfoCard(type);
        }

        /// <summary>
        /// Moves on only when all cash is invested and the main card has exactly two positions.
        /// With one position, or with cash left over, the yellow hint is shown again without
        /// auto-incrementing.
        /// </summary>
        protected override void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
        {
            if (_portfolioBO.GetPortfolioVO().HasInvestedAllCash() && _mainCard.GetCardData(true).GetListBusinessObjectDataForType<PositionSerializedData>(BusinessObjectType.POSITION).Count == 2)
                NextSubstep();
            else
                ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));

            base.HandleFinishCloseInfoCard(p_infoCardType);
        }

        /// <summary>
        /// Any change in owned tiles removes the circle hint before the base handling runs.
        /// </summary>
        protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
        {
            HideCircleHint();
            base.HandleTilesChanged(p_currentOwnedTiles, p_previousOwnedTiles);
        }

        /// <summary>
        /// All hints are hidden on every card open. The long-grid circle hint appears only on the
        /// first non-portfolio card this step instance opens, because the flag is then cleared.
        /// </summary>
        protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardtype)
        {
            HideAllHints();

            if (p_cardtype != InfoCard.InfoCardType.PORTFOLIO_INFO && _firstTimeOpeningSecurityCard)
            {
                ShowCircleHintForGrid(DirectionType.LONG);
                _firstTimeOpeningSecurityCard = false;
            }

            base.HandleFinishedOpenInfoCard(p_cardtype);
        }

        /// <summary>
        /// If the current card is not a SecurityInfoCard, the as-cast gives null and the call
        /// throws a NullReferenceException.
        /// </summary>
        private T GetGridManagerForCurrentCard<T>() where T : IGridManager
        {
            return (_view.GetCurrentInfoCard() as SecurityInfoCard).GetLongGridManager<T>();
        }

        /// <summary>
        /// The base Finish runs before interactions and timers are disabled.
        /// </summary>
        public override void Finish()
        {
            base.Finish();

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

        #endregion

        #region fields

        /// <summary>
        /// This is per instance, so a new StartStep built by the factory shows the circle hint
        /// again.
        /// </summary>
        private bool _firstTimeOpeningSecurityCard = true;
        private bool _yellowHintIsDisplaying = true;

        #endregion
    }
    #endregion

    /// <summary>
    /// Ad hoc trading step for this lab: it allows playback only with all cash invested in exactly
    /// two positions.
    /// </summary>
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
        /// The base is given the hint offset and a play condition that always returns false; Start
        /// then replaces that condition.
        /// </summary>
        public ADHOCTradingStep(int p_hintOffset) : base(p_hintOffset, () => false)
        {
        }

        /// <summary>
        /// Uses BasicStart instead of the base Start, then sets its own play rule and its two
        /// substeps.
        /// </summary>
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            BasicStart(p_strategy, p_view, p_args);
            
            _allowPlayConditional =
                () =>
                {
                    // numPositions holds a bool that is true only when the main card has exactly
                    // two positions.
                    var numPositions = _mainCard.GetCardData(true).GetListBusinessObjectDataForType<PositionSerializedData>(BusinessObjectType.POSITION).Count == 2;
                    return _portfolioBO.GetPortfolioVO().HasInvestedAllCash() && numPositions;
                };

            AddSubStep(() =>
                               {
                                   ShowHint(HintSettings.DefaultHintYellow());
                                   
                                   SetAllInputs(true, true, false, false, true, false);

                                   TransactionPlaySubstep();
                                   
                                   EnableTransactionViewCard();
                               });
            // The final hint substep runs after the trading substep.
            AddSubStep(SubstepFinalHint);
            StartSubSteps(null, 0f);
            
         
        }

        protected override void OnStartPlayingTimeline()
        {
            // Registers two hint windows, 0.20 to 0.55 and 0.56 to 1, before the base playback
            // handling runs.
            AddHintAtInterval(0.20f, 0.55f);
            AddHintAtInterval(0.56f, 1f);
           
            base.OnStartPlayingTimeline();
        }

        /// <summary>
        /// After all hints are hidden, the confirm button is turned off only on a
        /// PredefinedSecurityInfoCard; the null-conditional call leaves other card types as they
        /// are.
        /// </summary>
        protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
        {
            HideAllHints();
            (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.EnableConfirmButton(false);
            base.HandleFinishedOpenInfoCard(p_cardType);
        }
    }

}
