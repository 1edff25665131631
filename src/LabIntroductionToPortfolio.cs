/*
 * Runs a three-step guided lab on the main card. The first step places the portfolio object, waits
 * for a tap or a timeout, then animates it into place. The second has the learner drag a period
 * slider to its last period while hints change with progress. The last reports completion and may
 * offer a Done button that leads to the next content. Each step moves on by calling ChangeStep
 * with the next step type. Each Finish undoes the subscriptions and timers that its Start set up.
 */
using UnityEngine;
using Albeza;
using Beltato;
using Beltato.Static;
using Beltato.Optimization.Render;
using Beltato.Experiments;
using static Beltato.ExperimentStrategy;
using static Beltato.Strategy;

public class LabIntroductionToPortfolio : LabExperimentBase
{
    protected override void InitializeSteps()
    {
        // Each entry is a lambda that builds a new step object whenever it is invoked.
        _dictSteps.Add(Beltato.Strategy.StepType.START, () => { return new StartStep(); });
        _dictSteps.Add(Beltato.Strategy.StepType.FRONTVIEW_TAP_PLAY, () => { return new FrontViewTapStep(); });
        _dictSteps.Add(Beltato.Strategy.StepType.END, () => { return new EndStep(); });
    }

    class StartStep : FrontViewExperimentStep
    {
        /// <summary>
        /// Used as the divisor (0.75 + 1 = 1.75), so the starting return sits about 57% of the way
        /// up the card's y scaling range.
        /// </summary>
        private const float PORTFOLIO_Y_AXIS_RATIO = 0.75f;
        /// <summary>
        /// Share of the card's x scaling span by which the minimum x is pulled left during the
        /// intro tween; a span of 60 moves it by 9.
        /// </summary>
        private const float CARD_LEFT_BORDER_RATIO = 0.15f;
        /// <summary>
        /// Seconds after the first hint before the step continues as if the card had been tapped.
        /// </summary>
        private float _waitingTimeToEndStep = 8;
        private TimerNode _showHintTimer;
        private TimerNode _waitForTimeLimit;
        /// <summary>
        /// Created in Start and cancelled in Finish, so Finish assumes Start has run.
        /// </summary>
        private Albeza.TweenService.ITweenService _moveTweenService;
        public override void Start(Beltato.Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);

            _moveTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE);

            //Set PortfolioBO and  _view initial // set values here to avoid seeing transition in first frame
            _portfolioBO.GetListRisk()[0] = _mainCard.GetMinScaling().x / 100 + (_mainCard.GetMaxScaling().x - _mainCard.GetMinScaling().x) / 2 / 100;
            // Risk starts at the x midpoint and return at span / 1.75 above the y minimum, both
            // divided by 100; with x 20..80 and y 10..45 that gives 0.2 + 0.3 = 0.5 and 0.1 + 0.2
            // = 0.3. They are set before the first frame so no jump is visible.
            _portfolioBO.GetListReturn()[0] = _mainCard.GetMinScaling().y / 100 + (_mainCard.GetMaxScaling().y - _mainCard.GetMinScaling().y) / (PORTFOLIO_Y_AXIS_RATIO + 1) / 100;

            // The card is reset to step 0 of the period before its objects are redrawn.
            _view.InitializeCurrentPeriodType();
            _mainCard.SetCardCurrentStepInPeriod(0);
            _mainCard.UpdateCardObjectsRepresentation();

            _view.CancelDynamicScaling();
            _view.HideCardRulersAxisBars();
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            _view.SetToggleButtonsVisibility(false);

            _canvas.SetPlaybackButtonVisibility(false);
            _canvas.SetTimePeriodHUDVisibility(false);
            _canvas.SetPeriodSlideBarVisibility(false);

            _view.SetCardCurrentStepInPeriod(0);
            _canvas.SetPeriodSliderValue(0);

            _portfolioBO.ToggleShowCashText(true);
            _portfolioBO.SetObjectScale(new Vector3(2.127593f, 2.127593f, .05f));
            _mainCard.UpdateAllBusinessObjectsRepresentation();
            SetAllInputs(true, false, false, false, false, false, false);
            // Business objects and card gestures stay locked, so only the view-level tap handled
            // below can move the step on.
            _mainCard.SetBusinessObjectCollidersEnabled(false);
            _view.SetMainCardGestureLocked(true);

            // After a one-second delay the hint is shown, and the tap and the timeout are both
            // armed with the same handler, so whichever fires first drives the step.
            _showHintTimer = Timer.WaitSeconds(1f, () =>
            {
                HintManager.instance.ShowNewRectangleHintAtScreenPosition("MODULE_0_LAB_0_HINT_1", false, 1280, new Vector2(CameraManager.instance.screenWidth * .5f, CameraManager.instance.screenHeight * .18f), _greenHintOptions);
                _waitForTimeLimit = Timer.WaitSeconds(_waitingTimeToEndStep, HandlerMainCardTap);
                _view.SubscribeOnTap(HandlerMainCardTap);
                _view.EnableInputs(true);
                // Repeated after inputs are enabled, to keep business-object colliders off.
                _mainCard.SetBusinessObjectCollidersEnabled(false);
            });
        }

        /// <summary>
        /// Reached from either a tap or the timeout. It disarms both, hides the hint, then after
        /// one second runs a one-second cubic-out tween from 0 to 1. The tween shrinks risk and
        /// return toward zero, drives the object scale with the tween value and widens the card to
        /// the left. When the tween completes it changes to FRONTVIEW_TAP_PLAY.
        /// </summary>
        void HandlerMainCardTap()
        {
            _view.UnSubscribeOnTap(HandlerMainCardTap);
            // Stops the timeout from calling this handler a second time after a tap.
            _waitForTimeLimit.Cancel();
            HintManager.instance.HideTargetHint("MODULE_0_LAB_0_HINT_1");

            // Stored in the same field so that Finish can cancel this delay.
            _waitForTimeLimit = Timer.WaitSeconds(1, () =>
            {
                // Start values are captured once, so each frame interpolates from fixed values
                // instead of compounding; at p = 0.5 a risk of 0.5 becomes 0.25.
                var __initialRisk = _portfolioBO.GetListRisk()[0];
                var __initialReturn = _portfolioBO.GetListReturn()[0];
                var __initialCardMinScalingX = _mainCard.GetMinScaling().x;
                var __leftBorderWidth = (_mainCard.GetMaxScaling().x - _mainCard.GetMinScaling().x) * CARD_LEFT_BORDER_RATIO;
                _moveTweenService.StartNewTween(0f, 1f, 1f, EaseType.CUBIC_OUT,
                    (p_value) =>
                    {
                        _portfolioBO.GetListRisk()[0] = __initialRisk * (1 - p_value);
                        _portfolioBO.GetListReturn()[0] = __initialReturn * (1 - p_value);
                        _portfolioBO.SetObjectScale(p_value);
                        // Only min x is interpolated from the captured value; with min x 20 and
                        // span 60 it ends at 11. Min y and max are re-read each frame and kept.
                        _mainCard.SetMinMaxScaling(new Vector2(__initialCardMinScalingX - __leftBorderWidth * p_value, _mainCard.GetMinScaling().y), _mainCard.GetMaxScaling());
                    },
                    () =>
                    {
                        ChangeStep(StepType.FRONTVIEW_TAP_PLAY);
                    },
                    TweenLoopType.NONE, UpdateTimeType.UPDATE
                );
            });
        }

        /// <summary>
        /// Timers are null-checked because they exist only after their delays were scheduled. The
        /// portfolio scale is reset to one whatever point the tween reached.
        /// </summary>
        public override void Finish()
        {
            _view.UnSubscribeOnTap(HandlerMainCardTap);
            _showHintTimer?.Cancel();
            _waitForTimeLimit?.Cancel();
            _moveTweenService.CancelTween();
            _portfolioBO.SetObjectScale(Vector3.one);
        }

        public override StepType GetStepType()
        {
            return Beltato.Strategy.StepType.START;
        }
    }
    class FrontViewTapStep : FrontViewExperimentStep
    {
        /// <summary>
        /// Holds whichever timer is currently pending, so Pause, Resume and Finish act on the
        /// latest one.
        /// </summary>
        private TimerNode _circleHintNode;
        /// <summary>
        /// Band of the hint now shown: 0 for the first hint, 1 for the middle hint and 2 for the
        /// last hint.
        /// </summary>
        private int _currentHint = 0;
        private float _timePeriodsMax;
        public override void Start(Beltato.Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
            _mainCard.SetBusinessObjectCollidersEnabled(false);
            
            var f = (Portfolio)_mainCard.GetActivePortfolioObject();
            // The portfolio's scale follows its market value while the learner scrubs through
            // periods.
            f.ToggleScaleWithMarketValue(true);

            _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            _canvas.SetTimePeriodHUDVisibility(false);
            _canvas.SetPlaybackButtonVisibility(false);
            // Slider input starts disabled and is enabled about two seconds later by the timer
            // chain below.
            _view.EnablePeriodSliderBarInputs(false, true);
            _view.SetToggleButtonsVisibility(false);
            _canvas.EnableInputs(true);
            _view.SetMainCardGestureLocked(true);
            // These three handlers are removed again in Finish.
            _view.onPeriodSliderValueChange += HandleOnPeriodSliderDragging;
            _view.onPeriodSliderStartDragging += HandleOnPeriodSliderStartDrag;
            _view.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDrag;
            // Index of the last period; 11 return values give 10, so step 5 maps to ratio 0.5.
            _timePeriodsMax = (float)_portfolioBO.GetListReturn().Count - 1;

            _view.SetCardVerticalRulersOffsetX(0);
            // Vertical ruler offset is turned off here and turned back on by the end step's Done
            // handler.
            _view.SetCardRulersVerticalOffset(false);
            _view.SetCardRulerVerticalLinesText(false, 0);
            _view.SetCardRulerVerticalBar(false);

            _view.SetCardRulerVerticalLines(true, 0.5f);
            // After one second the circle around the hand and the first slider hint appear; after
            // one more second the slider accepts input.
            _circleHintNode = Timer.WaitSeconds(1f, () =>
            {
                HintManager.instance.ShowNewCircleOutlineHintAtWorldPosition("CIRCLE_1", 100, _canvas.GetHandRectTransform().position, _yellowHintOptions);
                HintManager.instance.ShowNewRectangleHintAtScreenPosition("MODULE_0_LAB_0_HINT_2", false, 1280, new Vector2(CameraManager.instance.screenWidth * .5f, CameraManager.instance.screenHeight * .2f), _yellowHintOptions);
                _circleHintNode = Timer.WaitSeconds(1, () =>
                {
                    _view.EnablePeriodSliderBarInputs(true, true);
                });
            });
        }

        /// <summary>
        /// The step advances only when the slider is released at the last period (ratio at least
        /// 1); releasing earlier does nothing. After all hints are hidden it waits three frames and
        /// then changes to END. With a single return value the divisor is 0, so step 0 yields NaN
        /// and never passes.
        /// </summary>
        protected void HandleOnPeriodSliderStopDrag(float p_step, TimePeriodType p_timePeriodType)
        {
            float __ratio = p_step / _timePeriodsMax;

            if (__ratio >= 1)
            {
                _view.EnablePeriodSliderBarInputs(false, true);
                HintManager.instance.HideAndDestroyAllHints(false, () =>
                {
                    _circleHintNode = Timer.WaitFrames(3, () =>
                    {
                        ChangeStep(StepType.END);
                    });
                });
            }
        }

        protected void HandleOnPeriodSliderStartDrag(float p_step, TimePeriodType p_timePeriodType)
        {
            HintManager.instance.HideTargetHint("CIRCLE_1");
        }
        /// <summary>
        /// Moves the card to the dragged step and swaps hints only when the band changes: ratio
        /// below 0.1, from 0.1 up to 0.7, and 0.7 or more. With a maximum of 10, steps 0, 3 and 8
        /// fall into the three bands. Because _currentHint starts at 0, the first band does not
        /// show again the hint already shown by the Start timer.
        /// </summary>
        protected void HandleOnPeriodSliderDragging(float p_step, TimePeriodType p_timePeriodType)
        {
            _view.SetCardCurrentStepInPeriod(p_step);
            float __ratio = p_step / _timePeriodsMax;
            if (__ratio < .1f && _currentHint != 0)
            {
                //MODULE_0_LAB_0_HINT_2
                HintManager.instance.HideTargetHint("MODULE_0_LAB_0_HINT_3");
                HintManager.instance.ShowNewRectangleHintAtScreenPosition("MODULE_0_LAB_0_HINT_2", false, 1280, new Vector2(CameraManager.instance.screenWidth * .5f, CameraManager.instance.screenHeight * .2f), _yellowHintOptions);
                _currentHint = 0;
                // Re-enables slider input when the learner drags back into the first band.
                _view.EnablePeriodSliderBarInputs(true, true);
            }
            else if (__ratio >= .1f && __ratio < .7f && _currentHint != 1)
            {
                //MODULE_0_LAB_0_HINT_3
                HintManager.instance.HideTargetHint("MODULE_0_LAB_0_HINT_2");
                HintManager.instance.HideTargetHint("MODULE_0_LAB_0_HINT_4");
                HintManager.instance.ShowNewRectangleHintAtScreenPosition("MODULE_0_LAB_0_HINT_3", false, 1280, new Vector2(CameraManager.instance.screenWidth * .5f, CameraManager.instance.screenHeight * .2f), _greenHintOptions);
                _currentHint = 1;
            }
            else if (__ratio >= .7f && _currentHint != 2)
            {
                //MODULE_0_LAB_0_HINT_4
                HintManager.instance.HideTargetHint("MODULE_0_LAB_0_HINT_3");
                HintManager.instance.ShowNewRectangleHintAtScreenPosition("MODULE_0_LAB_0_HINT_4", false, 1280, new Vector2(CameraManager.instance.screenWidth * .5f, CameraManager.instance.screenHeight * .2f), _greenHintOptions);
                _currentHint = 2;
            }
        }

        /// <summary>
        /// Only the pending timer is paused; slider handlers stay subscribed.
        /// </summary>
        public override void Pause()
        {
            _circleHintNode?.Pause();
        }

        public override void Resume()
        {
            _circleHintNode?.Resume();
        }

        /// <summary>
        /// Unsubscribes the slider events that Start added, so drags after this step no longer
        /// reach it.
        /// </summary>
        public override void Finish()
        {
            _circleHintNode?.Cancel();
            _view.onPeriodSliderValueChange -= HandleOnPeriodSliderDragging;
            _view.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDrag;
            _view.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDrag;
        }

        public override StepType GetStepType()
        {
            return Beltato.Strategy.StepType.FRONTVIEW_TAP_PLAY;
        }
    }

    class EndStep : FrontViewExperimentStep
    {
        /// <summary>
        /// Reports completion right away; the Done button is shown only if the catalogue has a next
        /// element after the current content ID.
        /// </summary>
        public override void Start(Beltato.Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);
            _view.SetMainCardGestureLocked(true);

            _strategy.onFinishStrategy?.Invoke(true);
            if(BeltatoBackend.instance.TOCDataService.IsNextTOCElementAvailable(BeltatoBackend.instance.CurrentGame.contentID))
            {
                _canvas.SetDoneButtonVisibility(true,0.5f);
                _canvas.onDoneButtonClick += HandleDoneButton;
            }

        }

        /// <summary>
        /// Removing a handler that was never added has no effect in C#, so this also works when no
        /// Done button was offered.
        /// </summary>
        public override void Finish()
        {
            _canvas.onDoneButtonClick -= HandleDoneButton;
            _canvas.SetDoneButtonVisibility(false,0);
        }

        public override StepType GetStepType()
        {
            return Beltato.Strategy.StepType.END;
        }

        /// <summary>
        /// Unsubscribes first, so a second click cannot run the exit again. After the camera's exit
        /// animation it cleans the card, returns it to the card pool, restores the ruler offset and
        /// requests the next content.
        /// </summary>
        private void HandleDoneButton()
        {
           
            _canvas.onDoneButtonClick -= HandleDoneButton;
            _canvas.Hide(true);
            HintManager.instance.HideAndDestroyAllHints(false);
            CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_out, () =>
            {
                _mainCard.Clean();
                PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, _mainCard.gameObject);
                _view.SetCardRulersVerticalOffset(true);
                _canvas.SetDoneButtonVisibility(false, 0);
                _strategy.onNextContent?.Invoke();
            });
        }
    }
}
