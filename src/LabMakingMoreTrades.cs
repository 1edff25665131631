/*
 * Runs a one-step lab in which the player buys long positions until no cash is left, after which
 * the timeline may play. StartStep reuses the ADHOC trading step but replaces its play condition
 * with a check that current cash is zero or below. Its six substeps advance from tap and info-card
 * events. Taps open cards that show only the long grid, and closing a card at the first substep
 * either prompts again while cash remains or moves on. Hint IDs 3 and 5 decide later advances.
 * InitializeSteps registers only START and END.
 */
using Beltato;
using static Beltato.InfoCard;
using static Beltato.ExperimentStrategy;
using UnityEngine;
using static Beltato.Strategy;
using Beltato.Analytics;

public class LabMakingMoreTrades : LabExperimentBase
{
	#region Inner Classes

	private class StartStep : ADHOCTradingStep
	{
		/// <summary>
		/// This flag belongs to each instance, so the long-grid circle hint appears only on the
		/// first non-portfolio card this step opens.
		/// </summary>
		private bool _openedCardFirstTime;

		/// <summary>
		/// The base receives an always-true condition, which the constructor body replaces straight
		/// away: play is allowed only once current cash is zero or negative.
		/// </summary>
		public StartStep(int p_hintOffset):
			base(p_hintOffset, () => true)
		{
			_allowPlayConditional = () => 
			{
				return _portfolioBO.GetPortfolioVO().getCurrentCash() <= 0f;
			};
		}

		public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
		{
			BasicStart(p_strategy, p_view, p_args);

			// Custom stuff
			_view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
			SetAllVisibility(true, true, true, false, true, false, false);
			
			_canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
			_canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
			_canvas.SetTimePeriodHUDVisibility(true);
			_view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
			_view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
			_canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
			_canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
			AdjustMinMaxScalingForMainCard(0.14f);
			_securities.ForEach((x) => x.SetAlpha(0f));
			_view.InitializeCurrentPeriodType(false);
			_mainCard.UpdateCardObjectsRepresentation();

			SetAllInputs(true, false, false, false, false, false, false);
			
			// Add substeps
			AddSubStep(() =>
			{
				ShowHint(HintSettings.DefaultHintYellow());
				SetAllInputs(true, true, false, false, true, false, false);
				
				_view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
				_view.onTapMainCardBusinessObject += HandleTapBusinessObject;
			});
			
			AddSubStep(() =>
			{
				ShowHint(HintSettings.DefaultHintGreen());
				SetAllInputs(true, false, false, false, false, false, false);
			});
			
			// Substep 2 removes every card handler this step added. If all cash is already spent,
			// the yellow hint is shown before TransactionPlaySubstep.
			AddSubStep(() =>
			{
				SetAllInputs(true, true, false, false, true, false, false);
                
				_view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
				_view.onTapMainCardBusinessObject -= HandleTapBusinessObject;

				_view.onFinishedOpenInfoCard -= HandleOpenInfoCard;
				_view.onFinishedCloseInfoCard -= HandleCloseInfoCard;
				_view.onStartCloseInfoCard -= HandleStartCloseInfoCard;
				_view.onLongTilesChanged -= HandleTilesChanged;
                
				if (_allowPlayConditional())
				{
					ShowHint(HintSettings.DefaultHintYellow());
				}
				
				TransactionPlaySubstep();
			});

			AddSubStep(() =>
			{
				ShowHint(HintSettings.DefaultHintYellow());
			});
			
			// Substep 4 shows its hint after 0.3 seconds. The 0.25-second delays below also use
			// DelayActionSafe.
			AddSubStep(() =>
			{
				DelayActionSafe(() =>
				{
					ShowHint(HintSettings.DefaultHintGreenBottom());
				}, 0.3f);
			});
			
			AddSubStep(() =>
			{
				ShowHint(HintSettings.DefaultHintYellowBottom());
			});

			StartSubSteps();
			
			return;
		}
		/// <summary>
		/// The period slider stays locked after the timeline finishes playing.
		/// </summary>
		protected override void OnTimelinePlayFinish()
		{
			base.OnTimelinePlayFinish();
			_canvas.EnablePeriodSliderInputs(false);
		}
        
        /// <summary>
        /// Hint 5 advances after a short delay. Before playback, _currentHintId is reset to 1 when
        /// play is allowed and to -1 otherwise, then the yellow hint is shown. The base handler
        /// always runs last.
        /// </summary>
        protected override void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
        {
            if (_currentHintId == 5)
            {
                DelayActionSafe(NextSubstep, 0.25f);
            }
            else if (!_isPlaybackStarted)
            {
                if (_allowPlayConditional())
                {
                    HideAllHints();
                    _currentHintId = 1;
                    ShowHint(HintSettings.DefaultHintYellow());
                }
                else
                {
                    HideAllHints();
                    _currentHintId = -1;
                    ShowHint(HintSettings.DefaultHintYellow());
                }
            }
            base.HandleFinishCloseInfoCard(p_cardType);
        }

        /// <summary>
        /// Opening the portfolio card while hint 3 is current advances the step; hints hide 0.25
        /// seconds after any card opens.
        /// </summary>
        protected override void HandleFinishOpenInfoCard(InfoCard.InfoCardType p_infoCardType)
        {
	        base.HandleFinishOpenInfoCard(p_infoCardType);

	        if (_currentHintId == 3 && p_infoCardType == InfoCard.InfoCardType.PORTFOLIO_INFO)
	        {
		        NextSubstep();
	        }
	        
            DelayActionSafe(HideAllHints, 0.25f);
        }
        
        /// <summary>
        /// Acts only when _currentAction is 0 or 2 and ignores other taps. Securities open with
        /// restriction triggers on and the short grid hidden, which leaves only the long grid
        /// usable.
        /// </summary>
        private void HandleTapBusinessObject(BusinessObject p_businessObject)
        {
            if (_currentAction == 0 || _currentAction == 2)
            {
	            HideAllHints();
	            
                _view.onFinishedOpenInfoCard -= HandleOpenInfoCard;
                _view.onFinishedOpenInfoCard += HandleOpenInfoCard;
                
                _view.onLongTilesChanged -= HandleTilesChanged;
                _view.onLongTilesChanged += HandleTilesChanged;
                
                OpenInfoCardForBusinessObject(p_businessObject, true);
                
                if (p_businessObject.GetBusinessObjectData().businessObjectType == BusinessObject.BusinessObjectType.SECURITY)
                {
                    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.ActivateRestrictionTriggers(true, true);
                    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.SetShortGridVisibility(false);
                }
            }
        }
        
        /// <summary>
        /// Unsubscribes itself after each open. At action 0 or 2, it wires the close handlers,
        /// lifts only the long restriction trigger and enables card input.
        /// </summary>
        private void HandleOpenInfoCard(InfoCard.InfoCardType p_cardType)
        {
	        if (!_openedCardFirstTime && p_cardType != InfoCard.InfoCardType.PORTFOLIO_INFO)
	        {
		        ShowCircleHintForGrid(DirectionType.LONG);
		        _openedCardFirstTime = true;
	        }
            
            _view.onFinishedOpenInfoCard -= HandleOpenInfoCard;
            
            if (_currentAction == 0 || _currentAction == 2)
            {
                _view.onFinishedCloseInfoCard -= HandleCloseInfoCard;
                _view.onFinishedCloseInfoCard += HandleCloseInfoCard;
                
                _view.onStartCloseInfoCard -= HandleStartCloseInfoCard;
                _view.onStartCloseInfoCard += HandleStartCloseInfoCard;

                (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.DeactivateRestrictionTriggers(true, false);
                
                _view?.SetInfoCardInput(true, true);
            }
        }

        /// <summary>
        /// At action 0 the player has to spend all cash. If cash remains, the prompt is shown again
        /// without auto increment and the slider is locked. If cash is at zero, for example after
        /// buying with the whole balance, the step advances to substep 1.
        /// </summary>
        private void HandleCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
        {
            _view.onLongTilesChanged -= HandleTilesChanged;
            HideCircleHint();
            if (_currentAction == 0)
            {                
                if (_portfolioBO.GetPortfolioVO().getCurrentCash() > 0f)
                {
	                ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
	                _canvas.EnablePeriodSliderInputs(false);
                }
                else
                {
                    NextSubstep();
                }
            }
        }

        /// <summary>
        /// Unsubscribes before advancing, so a single tap advances exactly once.
        /// </summary>
        private void HandleViewTap()
        {
            _view.UnSubscribeOnTap(HandleViewTap);
            NextSubstep();
        }
        
        /// <summary>
        /// Any change to the long grid clears the circle hint.
        /// </summary>
        protected void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
        {
            HideCircleHint();
        }

        /// <summary>
        /// This is a one-shot handler that hides hints as a card starts closing.
        /// </summary>
        private void HandleStartCloseInfoCard(InfoCard.InfoCardType _infoCardType)
        {
            _view.onStartCloseInfoCard -= HandleStartCloseInfoCard;
            HideAllHints();
        }

        /// <summary>
        /// A -= on a handler that is not attached leaves the event unchanged, so these removals can
        /// run whichever substep the step stopped at.
        /// </summary>
        protected override void DisableAllInteractionsAndTimers()
        {
            base.DisableAllInteractionsAndTimers();
            _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
            _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
            _view.onFinishedOpenInfoCard -= HandleOpenInfoCard;
            _view.onFinishedCloseInfoCard -= HandleCloseInfoCard;
            _view.onLongTilesChanged -= HandleTilesChanged;
            
            _view.UnSubscribeOnTap(HandleViewTap);
            _view.onStartCloseInfoCard -= HandleStartCloseInfoCard;
        }
		
		/// <summary>
		/// Runs the base finish first, then detaches every handler this step attached.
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
    }

    #endregion
    /// <summary>
    /// StartStep(0) begins its hint offsets at zero.
    /// </summary>
    protected override void InitializeSteps()
    {
        _dictSteps.Add(StepType.START, () => new StartStep(0));
		_dictSteps.Add(StepType.END, () => new EndExperimentStep(6));
    }
}
