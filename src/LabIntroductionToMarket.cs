/*
 * Runs a guided lab that walks the player through a market view in a fixed chain of steps, each a
 * nested FrontViewExperimentStep created on demand by the factories registered in InitializeSteps.
 * The start step fades in an equity, an ETF and a commodity, one per tap. The rulers step then
 * reveals vertical and horizontal rulers on timers. The timeline step waits for the period slider
 * to reach 0.5 or below and then 0, and the backwards step has the player play or drag through the
 * analysis period while hints follow the slider position. The end step may offer a Done button
 * that leads to the next content. Steps hand over through ChangeStep, and each step's Finish
 * removes the handlers and stops the timers, tweens or coroutines it started.
 */
using Beltato;
using Beltato.Optimization.Render;
using Beltato.Static;
using System;
using System.Collections;
using System.Collections.Generic;
using static Beltato.ExperimentStrategy;
using UnityEngine;
using static Beltato.ExperimentStrategy.ViewStrategyStep;
using static Beltato.Security;
using static Beltato.Strategy;
using static Beltato.BusinessObject;
using static FrontViewCanvas;
using static PeriodData;
using static Albeza.Timer;
using Albeza.TweenService;

public class LabIntroductionToMarket : LabExperimentBase {
    /// <summary>
    /// Reveals the securities one at a time: every tap hides the hint, and after a one-second wait
    /// the next hint appears and the next security fades in, until the completion check sends the
    /// lab to the rulers step.
    /// </summary>
    private class StartStep : FrontViewExperimentStep {
        /// <summary>
        /// Starts at -2 because ShowNextHintAndEquityTimer increments before use. The first call
        /// gives -1, which shows a hint but no security, and the next calls give 0, 1 and 2, the
        /// three display slots.
        /// </summary>
        private int _currentEquityToDisplay = -2;
        /// <summary>
        /// Slot 0 holds the equity's unique ID, slot 1 the ETF-market ETF and slot 2 the commodity
        /// ETF. A slot stays null when no security of that kind is present.
        /// </summary>
        private string[] _securitiesDisplayOrderByCusip;
        private Albeza.TimerNode _nextHintTimer;
        /// <summary>
        /// Keeps every fade tween so that Finish can cancel any that are still running.
        /// </summary>
        private List<ITweenService> _alphaSecuritiesTween;

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
            base.Start(p_strategy, p_view, p_args);

            _alphaSecuritiesTween = new List<ITweenService>();

            // All securities start fully transparent, so only those faded in by ShowNextEquity
            // become visible.
            _securities.ForEach(x => x.SetAlpha(0));

            // Sorts by the first entry of each risk list, highest first. When two securities fill
            // the same slot below, the later, lower-risk one overwrites the earlier one.
            _securities.Sort((x, y) => y.GetListRisk()[0].CompareTo(x.GetListRisk()[0]));

            _securitiesDisplayOrderByCusip = new string[3];
            // The display order comes from the security type, not from the sort position. An ETF
            // is routed by its serialized market type, and other market types are ignored.
            for (int i = 0; i < _securities.Count; i++) {
                switch (_securities[i].GetSecurityType()) {
                    case SecurityType.EQUITY: 
                        _securitiesDisplayOrderByCusip[0] = _securities[i].GetUniqueID();
                        break;
                    case SecurityType.ETF:
                        switch ((_securities[i] as ETF).GetETFSerializedData().marketType) {
                            case MarketType.ETF:
                                _securitiesDisplayOrderByCusip[1] = _securities[i].GetUniqueID();
                                break;
                            case MarketType.COMMODITY:
                                _securitiesDisplayOrderByCusip[2] = _securities[i].GetUniqueID();
                                break;
                        }
                        break;
                }
            }

            AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE, 0);

            _view.InitializeCurrentPeriodType(false);
            _mainCard.UpdateCardObjectsRepresentation();
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            _view.SetToggleButtonsVisibility(false);

            _canvas.SetPlaybackButtonVisibility(false);
            _canvas.SetTimePeriodHUDVisibility(false);
            _canvas.HidePeriodSlider();
            _view.EnableInputs(false);
            _view.SetMainCardGestureLocked(true);
            _view.EnableLateralTriggersGestures(false);
            _mainCard.SetBusinessObjectCollidersEnabled(false);

            _view.HideCardRulersAxisBars();
            _view.SetCardRulerVerticalLines(true, 1.0f);
            _view.SetCardVerticalRulersOffsetX(0);
            _view.SetCardRulersVerticalOffset(false);

            // The minimum is scaled up before it is applied. For example, a fitted minimum of 0.5
            // becomes 0.7, while the maximum stays the same.
            _mainCard.GetMinMaxScalingToFitBOsForAllSteps(out var min, out var max);

            _mainCard.SetMinMaxScaling( min * 1.4f, max);

            // Begins the tap-driven loop. Taps are not accepted until the first timer has run and
            // the 0.25-second input delay has passed.
            ShowNextHintAndEquityTimer();
            _mainCard.SetBusinessObjectCollidersEnabled(false);
        }

        private void ShowNextHintAndEquityTimer() {
            // Dropping the tap handler first means taps made during the waits are ignored, and the
            // handler is never subscribed twice.
            _view.UnSubscribeOnTap(ViewTapHandler);
            _nextHintTimer = WaitSeconds(1.0f, () => {
                // Tap input is re-armed 0.25 seconds after the hint appears, so the tap that
                // triggered this round cannot also skip the new hint.
                _inputTimer = WaitSeconds(0.25f, () => {
                    OnSafe(() => _view.SubscribeOnTap(ViewTapHandler));
                });
                _currentEquityToDisplay++;
                ShowHint(HintSettings.DefaultHintGreen());
                ShowNextEquity(_currentEquityToDisplay);
            });
        }

        private void ShowNextEquity(int p_equityIndex) {
            if (p_equityIndex >= 0) {
                // Finds the card's business object for the slot's ID. The null-conditional call in
                // the tween callback covers a lookup that returns nothing.
                var security = _mainCard.GetBusinessObjectByUniqueID(Beltato.BusinessObject.BusinessObjectType.SECURITY, _securitiesDisplayOrderByCusip[p_equityIndex] );
                // Each reveal gets its own tween from the shared factory, and the newest tween is
                // the last list entry, which is driven below.
                _alphaSecuritiesTween.Add(Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create());
                _alphaSecuritiesTween[_alphaSecuritiesTween.Count - 1].StartNewTween(
                    0f,
                    1.0f,
                    1.0f,
                    EaseType.CUBIC_OUT,
                    p_value => security?.SetAlpha(p_value)
                );
            }
        }

        /// <summary>
        /// Every tap shuts down input and timers before deciding whether to move on, so no second
        /// tap can run during the one-second transition.
        /// </summary>
        private void ViewTapHandler() {
            DisableAllInteractionsAndTimers();
            HideAllHints();
            if (IsStepsFinished() == true) {
                WaitSeconds(1.0f, () => {
                    OnSafe(() => ChangeStep(StepType.RULERS_PRESENTATION));
                });
            }
            else {
                ShowNextHintAndEquityTimer();
            }
        }

        /// <summary>
        /// Compares the base step's _currentHintId with the slot count of 3. The step is finished
        /// only once that id equals 3.
        /// </summary>
        private bool IsStepsFinished() {
            return _currentHintId == _securitiesDisplayOrderByCusip.Length;
        }

        /// <summary>
        /// Extends the base cleanup with this step's own hint timer, input timer and tap
        /// subscription.
        /// </summary>
        protected override void DisableAllInteractionsAndTimers() {
            base.DisableAllInteractionsAndTimers();
            _nextHintTimer?.Cancel();
            _inputTimer?.Cancel();
            _view.UnSubscribeOnTap(ViewTapHandler);
        }

        /// <summary>
        /// Also cancels the fade tweens, so a security that is mid-fade stops changing alpha once
        /// the step ends.
        /// </summary>
        public override void Finish() {
            DisableAllInteractionsAndTimers();
            _alphaSecuritiesTween.ForEach(t => t.CancelTween());
        }

        public override StepType GetStepType() {
            return StepType.START;
        }
    }
    
    /// <summary>
    /// Queues four substeps, in which a hint and a ruler reveal alternate. When all have run,
    /// OnFinishedAllSubSteps moves on to the period-selection step.
    /// </summary>
    private class RulersStep : FrontViewExperimentStep {
        private const int HINT_OFFSET = 4;

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
            base.Start(p_strategy, p_view, p_args);
            
            _view.SetMainCardGestureLocked(true);

            _hintOffset = HINT_OFFSET;
            AddSubStep( () => ShowHint(HintSettings.DefaultHintGreen()));
            AddSubStep(ShowVerticalRisk);
            AddSubStep( () => ShowHint(HintSettings.DefaultHintGreen()));
            AddSubStep(ShowHorizontalRisk);
            
            NextSubstep();
        }
        
        /// <summary>
        /// Shows the vertical ruler bar and its labels. It advances by itself after two seconds
        /// through DelayActionSafe, without waiting for input.
        /// </summary>
        private void ShowVerticalRisk() {
            _view.ResetCardVerticalRulersOffsetX();
            _view.SetCardRulersVerticalOffset(true);
            _view.SetCardRulerVerticalBar(true, 1.0f);
            _view.SetCardRulerVerticalLinesText(true, 1.0f);
            DelayActionSafe(NextSubstep, 2.0f);
        }
        
        /// <summary>
        /// Shows the horizontal ruler bar and its labels the same way, and advancing from here ends
        /// the substep queue.
        /// </summary>
        private void ShowHorizontalRisk() {
            _view.SetCardRulerHorizontalBar(true, 1.0f);
            _view.SetCardRulerHorizontalLinesText(true, 1.0f);
            DelayActionSafe(NextSubstep, 2.0f);
        }
        
        public override void Finish() {
            DisableAllInteractionsAndTimers();
        }

        protected override void OnFinishedAllSubSteps() {
            ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_PERIOD);
        }

        protected override void DisableAllInteractionsAndTimers() {
            base.DisableAllInteractionsAndTimers();
        }
        
        public override StepType GetStepType() {
            return StepType.RULERS_PRESENTATION;
        }
    }
    
    /// <summary>
    /// Teaches the period slider in four substeps. The third and fourth substeps each wait for the
    /// slider value to fall to a threshold, first 0.5 and then 0, before advancing.
    /// </summary>
    private class TimelineStep : FrontViewExperimentStep {
        private const int HINT_OFFSET = 6;

        /// <summary>
        /// The slider value at or below which _onProgressExecute fires. For example, with 0.5, a
        /// value of 0.6 does nothing and a value of 0.48 advances.
        /// </summary>
        private float _progressTrigger;
        /// <summary>
        /// The action run once the threshold is met. NextSubstep clears it so later slider events
        /// cannot advance twice.
        /// </summary>
        private Action _onProgressExecute;
        
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
            base.Start(p_strategy, p_view, p_args);

            _hintOffset = HINT_OFFSET;

            _canvas.ChangeCurrentPeriodSliderTimePeriod(TimePeriodType.ANALYSIS);
            _view.EnableInputs(false);
            _view.EnablePeriodSliderBarInputs(false, true);

            _view.SetCardCurrentStepInPeriod(0.0f);

            _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodStateType.SELECTED);
            _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodStateType.DEACTIVATED);

            _view.SetMainCardGestureLocked(true);
            
            AddSubStep(() => ShowHint(HintSettings.DefaultHintGreen()));

            AddSubStep( () => {
                ShowTimePeriodSlider();
                ShowHint(HintSettings.DefaultHintGreen());
            });
            
            // Subscribes anew because NextSubstep removed the handler. The slider bar inputs are
            // enabled only for this wait.
            AddSubStep( () => {
                ShowHint(HintSettings.DefaultHintYellow());
                _progressTrigger = 0.5f;
                _canvas.onPeriodSliderChange += HandleOnPeriodSliderValueChange;
                _onProgressExecute = () => NextSubstep();
                _canvas.EnableInputs(true);
                _view.EnablePeriodSliderBarInputs(true, true);	
            });
            
            // The threshold 0 requires the slider to reach its very start before the substep queue
            // finishes.
            AddSubStep(() => {
                ShowHint(HintSettings.DefaultHintGreen());
                _progressTrigger = 0f;
                _canvas.onPeriodSliderChange += HandleOnPeriodSliderValueChange;
                _onProgressExecute = NextSubstep;
                _canvas.EnableInputs(true);
                _view.EnablePeriodSliderBarInputs(true, true);	
            });

            StartSubSteps(null);
        }

        private void ShowTimePeriodSlider() {
            _canvas.SetTimePeriodHUDVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
        }

        /// <summary>
        /// Input is switched off, the pending action is cleared and the handler is removed before
        /// the base advance, so every threshold substep starts from a clean subscription.
        /// </summary>
        protected override void NextSubstep() {
            _view.EnableInputs(false);
            _onProgressExecute = null;
            _canvas.onPeriodSliderChange -= HandleOnPeriodSliderValueChange;
            base.NextSubstep();
        }
        
        /// <summary>
        /// Fires on every slider change once the value is at or below the trigger. The unsubscribe
        /// in NextSubstep keeps this to one advance per substep.
        /// </summary>
        private void HandleOnPeriodSliderValueChange(float p_value, TimePeriodType p_timePeriod) {
            if (p_value <= _progressTrigger) {
                _onProgressExecute?.Invoke();
            }
        }

        protected override void DisableAllInteractionsAndTimers() {
            base.DisableAllInteractionsAndTimers();
            _canvas.onPeriodSliderChange -= HandleOnPeriodSliderValueChange;
        }

        public override void Finish() {
            DisableAllInteractionsAndTimers();
        }

        protected override void OnFinishedAllSubSteps() {
            ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_PERIOD_BACKWARDS);
        }
        
        public override StepType GetStepType() {
            return StepType.TIMEPERSPECTIVE_SELECT_PERIOD;
        }
    }

    /// <summary>
    /// Has the player move through the analysis period by playback or by dragging. A per-frame
    /// coroutine keeps the position hint current until _isPeriodBarReachedEnd is set, then stops
    /// playback, advances and disables the slider.
    /// </summary>
    private class TimelineBackwardsStep : FrontViewExperimentStep {
        private const int HINT_OFFSET = 10;
        /// <summary>
        /// Set by the slider and drag handlers. Each event overwrites it, so it reflects only the
        /// most recent event.
        /// </summary>
        private bool _isPeriodBarReachedEnd;
        private Coroutine _periodBarCoroutine;
        private bool _isPlayingForward;
        
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
            base.Start(p_strategy, p_view, p_args);

            _hintOffset = HINT_OFFSET;
            
            _canvas.SetTimePeriodHUDVisibility(true);
            _canvas.EnableInputs(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            _canvas.ChangeCurrentPeriodSliderTimePeriod(TimePeriodType.ANALYSIS);
            _view.EnablePeriodSliderBarInputs(false, true);
            
            _view.SetCardCurrentStepInPeriod(0.0f);
            _canvas.SetPeriodSliderValue(0.0f);
            _mainCard.UpdateAllBusinessObjectsRepresentation();

            _view.SetMainCardGestureLocked(true);

            _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodStateType.SELECTED);
            _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodStateType.DEACTIVATED);

            AddSubStep(() => ShowHint(HintSettings.DefaultHintGreen()));
            
            AddSubStep(() => {
                // Three interval hints cover 0–0.52, 0.52–0.79 and 0.79–1 of the slider. The
                // coroutine selects between them through ShowHintForStepValue.
                AddHintAtInterval(0.0f, 0.52f, HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
                AddHintAtInterval(0.52f, 0.79f);
                AddHintAtInterval(0.79f, 1f, HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
                
                PressPlayOrMovePeriodSliderToHalf();
            });
            
            AddSubStep(() => ShowHint(HintSettings.DefaultHintGreen()));
            
            NextSubstep();
        }

        /// <summary>
        /// Each handler is removed before it is added. Calling this again therefore still leaves
        /// exactly one subscription per event.
        /// </summary>
        private void InitializePeriodSlider() {
            _canvas.EnableInputs(true);
            _view.EnablePeriodSliderBarInputs(true, true);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.ChangePlaybackButtonState(PlaybackButtonState.ENABLED);
            _canvas.SetPlaybackButtonImageForAction(ButtonActionType.PLAY);
            _canvas.onPlaybackButtonClick -= HandleHitPlayForwardButton;
            _canvas.onPeriodSliderChange -= HandleOnPeriodSliderValueChange;
            _canvas.onPlaybackButtonClick += HandleHitPlayForwardButton;
            _canvas.onPeriodSliderChange += HandleOnPeriodSliderValueChange;
            _view.onPeriodSliderStartDragging -= HandlePeriodBarStartDragging;
            _view.onPeriodSliderStartDragging += HandlePeriodBarStartDragging;
            _view.onPeriodSliderStopDragging -= HandlePeriodBarStopDragging;
            _view.onPeriodSliderStopDragging += HandlePeriodBarStopDragging;
        }

        /// <summary>
        /// Removes the playback and slider-change handlers but leaves the drag handlers, which
        /// Finish removes.
        /// </summary>
        private void DisablePeriodSliderBar() {
            _view.EnablePeriodSliderBarInputs(false, true);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            _canvas.SetPlaybackButtonImageForAction(ButtonActionType.PLAY);
            _canvas.onPlaybackButtonClick -= HandleHitPlayForwardButton;
            _canvas.onPeriodSliderChange -= HandleOnPeriodSliderValueChange;
        }

        /// <summary>
        /// Arms the slider and playback button, then starts the coroutine on the view. The handle
        /// is stored so cleanup can stop it.
        /// </summary>
        protected void PressPlayOrMovePeriodSliderToHalf() {
            InitializePeriodSlider();
            _periodBarCoroutine = _view.StartCoroutine(PeriodBarProgressReached());
            _canvas.SetPlaybackButtonImageForAction(ButtonActionType.PLAY);
        }
        
        /// <summary>
        /// Toggles playback on the local _isPlayingForward flag. Only the second callback of
        /// AttemptToStartPlayForward sets the flag, and the end check in
        /// HandleOnPeriodSliderValueChange depends on it.
        /// </summary>
        private void HandleHitPlayForwardButton() {
            if (_isPlayingForward == false) {
                _view.AttemptToStartPlayForward(() => {
                    _canvas.SetPlaybackButtonImageForAction(ButtonActionType.PLAY);
                    _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                    _view.onPeriodSliderStartDragging -= HandlePeriodBarStartDragging;
                    _view.onPeriodSliderStopDragging -= HandlePeriodBarStopDragging;
                }, () => {
                    _canvas.SetPlaybackButtonImageForAction(ButtonActionType.PAUSE);
                    _isPlayingForward = true;
                });
            }
            else {
                // Both the start and stop paths unsubscribe the drag handlers. After the first
                // play or stop, dragging no longer triggers HandlePeriodBarStartDragging or
                // HandlePeriodBarStopDragging.
                _view.StopPlayforward(() => {
                    _canvas.SetPlaybackButtonImageForAction(ButtonActionType.PLAY);
                    _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
                    _isPlayingForward = false;
                    _view.onPeriodSliderStartDragging -= HandlePeriodBarStartDragging;
                    _view.onPeriodSliderStopDragging -= HandlePeriodBarStopDragging;

                }, false);
            }
        }

        /// <summary>
        /// Polls once per frame rather than reacting to events, passing the latest slider value to
        /// the interval hints.
        /// </summary>
        private IEnumerator PeriodBarProgressReached() {
            while (_isPeriodBarReachedEnd == false) {
                ShowHintForStepValue(_timelineProgress);
                yield return null;
            }

            // Playback is stopped before advancing, so the view does not keep playing under the
            // next substep's hint.
            _view.StopPlayforward(null, false);
            NextSubstep();
            DisablePeriodSliderBar();
        }
        
        /// <summary>
        /// Stores the value for the coroutine. Reaching the end through this event counts only
        /// while playing forward. For example, 1.0 during playback sets the flag, while 1.0 reached
        /// by dragging does not.
        /// </summary>
        private void HandleOnPeriodSliderValueChange(float p_value, TimePeriodType p_timePeriod) {
            _timelineProgress = p_value;
            _isPeriodBarReachedEnd = p_value >= 1f && _isPlayingForward;
        }
        
        private void HandlePeriodBarStopDragging(float p_value, TimePeriodType p_time) {
            _isPeriodBarReachedEnd = p_value >= 52f;
        }
        
        /// <summary>
        /// Dragging interrupts playback and resets the button to a clickable play state. It also
        /// clears _isPlayingForward, so slider changes while dragging cannot mark the end.
        /// </summary>
        private void HandlePeriodBarStartDragging(float p_value, TimePeriodType p_timePeriod) {
            _view.StopPlayforward(null, true);
            _canvas.SetPlaybackButtonImageForAction(ButtonActionType.PLAY);
            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
            _isPlayingForward = false;
        }
        
        protected override void DisableAllInteractionsAndTimers() {
            if (_periodBarCoroutine != null) {
                _view.StopCoroutine(_periodBarCoroutine);
            }
        }
        
        /// <summary>
        /// Stops the coroutine and removes all four handlers that InitializePeriodSlider may have
        /// added.
        /// </summary>
        public override void Finish() {
            DisableAllInteractionsAndTimers();
            if (_periodBarCoroutine != null) {
                _view.StopCoroutine(_periodBarCoroutine);
            }

            _canvas.onPlaybackButtonClick -= HandleHitPlayForwardButton;
            _canvas.onPeriodSliderChange -= HandleOnPeriodSliderValueChange;
            _view.onPeriodSliderStartDragging -= HandlePeriodBarStartDragging;
            _view.onPeriodSliderStopDragging -= HandlePeriodBarStopDragging;
        }
        
        public override StepType GetStepType() {
            return StepType.TIMEPERSPECTIVE_SELECT_PERIOD_BACKWARDS;
        }
    }
    
    /// <summary>
    /// Final step. If more table-of-contents content follows the current game, it shows a Done
    /// button and a hint; otherwise the substep shows nothing.
    /// </summary>
    private class EndStep : FrontViewExperimentStep {
        public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
            base.Start(p_strategy, p_view, p_args);
            _hintOffset = 15;

            _view.EnableInputs(true);
            _view.EnablePeriodSliderBarInputs(false, true);
            _view.SetMainCardGestureLocked(true);
            AddSubStep(() => {
                // Both the check and the content ID come from the backend singleton's current
                // game.
                if (Beltato.BeltatoBackend.instance.TOCDataService.IsNextTOCElementAvailable(Beltato.BeltatoBackend.instance.CurrentGame.contentID)) {
                    _canvas.SetDoneButtonVisibility(true, 0.5f);
                    _canvas.onDoneButtonClick += HandleDoneButton;
                
                    ShowHint( HintSettings.DefaultHintYellow());
                }
            });
            NextSubstep();
        }

        /// <summary>
        /// Removes the Done handler and hides the button, whether or not the button was ever shown.
        /// </summary>
        public override void Finish() {
            _canvas.onDoneButtonClick -= HandleDoneButton;
            _canvas.SetDoneButtonVisibility(false, 0.0f);
        }
        
        public override StepType GetStepType() {
            return StepType.END;
        }
        
        private void HandleDoneButton() {
            // The handler is removed before anything else, so repeated clicks during the camera
            // animation do nothing.
            _canvas.onDoneButtonClick -= HandleDoneButton;
            _canvas.Hide(true);
            HintManager.instance.HideAndDestroyAllHints();
            // Cleanup waits for the camera animation to complete: the card is cleaned and returned
            // to the pool before the strategy's finish and next-content callbacks are invoked.
            CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_out, () => {
                _mainCard.Clean();
                PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, _mainCard.gameObject);
                _view.SetCardRulersVerticalOffset(true);
                _canvas.SetDoneButtonVisibility(false, 0.0f);
                _strategy.onFinishStrategy?.Invoke(true);
                _strategy.onNextContent?.Invoke();
            });
        }
    }   

    public override Beltato.ETFRenderMode etfMode => Beltato.ETFRenderMode.SPECIALIZED;

    /// <summary>
    /// Each entry is a factory, so a fresh step instance is built for every StepType, and each key
    /// may be added only once. The shown handovers run START, RULERS_PRESENTATION,
    /// TIMEPERSPECTIVE_SELECT_PERIOD, then TIMEPERSPECTIVE_SELECT_PERIOD_BACKWARDS.
    /// </summary>
    protected override void InitializeSteps() {
        _dictSteps.Add(StepType.START, () => new StartStep());
        _dictSteps.Add(StepType.RULERS_PRESENTATION, () => new RulersStep());
        _dictSteps.Add(StepType.TIMEPERSPECTIVE_SELECT_PERIOD, () => new TimelineStep());
        _dictSteps.Add(StepType.TIMEPERSPECTIVE_SELECT_PERIOD_BACKWARDS, () => new TimelineBackwardsStep());
        _dictSteps.Add(StepType.END, () => new EndStep());
    }
}
