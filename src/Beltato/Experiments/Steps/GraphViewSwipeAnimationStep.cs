/*
 * Runs an experiment step that waits for the user to swipe the main card right while a tutorial
 * loops. After 3 seconds a circle outline hint appears near the left edge; 0.5 seconds later it
 * hides and a tween plays the camera_time_in animation forward. The camera then rewinds, and 4
 * seconds later the cycle restarts. Taps, swipe starts, completed swipes and cancelled swipes stop
 * or restart the loop through CancelSwipeRightTutorialAnimation. Pending work lives in two timer
 * fields and one tween service, which Finish cancels; Start must run first because it creates that
 * service.
 */
namespace Beltato.Experiments.Steps
{
    using UnityEngine;
    using Albeza;
    using Beltato.Optimization.Render;
    using Albeza.TweenService;

    public class GraphViewSwipeAnimationStep : ExperimentStrategy.FrontViewExperimentStep
    {
        /// <summary>
        /// _timerNodule holds the initial 3-second wait. _swipeRightCooldownNodule holds, in turn,
        /// the 0.5-second hint delay and then the 4-second pause after a rewind.
        /// </summary>
        protected TimerNode _timerNodule;
        protected TimerNode _swipeRightCooldownNodule;
        private ITweenService _swipeRightTweenService;

        public GraphViewSwipeAnimationStep(int p_offset)
        {
            // The offset is stored in the base step's hint offset field.
            _hintOffset = p_offset;
        }

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);

            // Created on each Start from the shared factory. Every handler and Finish call it
            // without a null check, so they rely on Start having run.
            _swipeRightTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            StartSwipeRightTutorialAnimation();

            ShowHint(ExperimentStrategy.ViewStrategyStep.HintSettings.DefaultHintYellow());
            _view.EnableLateralTriggersGestures(true);
            // Removing before adding keeps each handler subscribed only once, even if Start runs
            // again on the same view.
            _view.onRightSwipeMainCard -= HandleOnStrategyRightSwipeMainCard;
            _view.onRightSwipeMainCard += HandleOnStrategyRightSwipeMainCard;

            _view.onRightSwipeCancelMainCard -= HandleOnStrategyRightSwipeCancelMainCard;
            _view.onRightSwipeCancelMainCard += HandleOnStrategyRightSwipeCancelMainCard;

            _view.onStartRightSwipeMainCard -= HandleOnStrategyStartRightSwipeMainCard;
            _view.onStartRightSwipeMainCard += HandleOnStrategyStartRightSwipeMainCard;

            // Every transaction kind is allowed here, while the edit condition function always
            // returns false.
            SetTransactionEnabled(new ExperimentStrategy.FrontViewExperimentStep.TransactionSecuritySettings()
                    .SetTransactionEditConditionFunc(() => { return false; })
                    .SetAllowCloseButtonTransaction(true)
                    .SetAllowConfirmWithoutInvesting(true)
                    .SetAllowLongTransaction(true)
                    .SetAllowShortTransaction(true));
            _timelineProgress = 1;
        }

        protected override void HandleTapOnBusinessObject(BusinessObject p_businessObject)
        {
            // A tap stops the loop and rewinds the camera before the base handling runs.
            CancelSwipeRightTutorialAnimation(true);
            base.HandleTapOnBusinessObject(p_businessObject);
        }

        protected override void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
        {
            base.HandleFinishCloseInfoCard(p_cardType);
            // The loop restarts from its 3-second wait once an info card has finished closing.
            StartSwipeRightTutorialAnimation();
        }

        protected override void HandleOnStrategyRightSwipeMainCard()
        {
            base.HandleOnStrategyRightSwipeMainCard();
            // A completed swipe ends the loop without rewinding the camera.
            CancelSwipeRightTutorialAnimation(false);
        }

        protected void StartSwipeRightTutorialAnimation()
        {
           // Cancels any pending 3-second wait, so repeated starts do not stack that timer.
           _timerNodule?.Cancel();
            _timerNodule = Timer.WaitSeconds(3f, () => {
                // The hint is added only when no hint with this id is showing. It is placed at
                // 3.5% of screen width and mid-height, e.g. (67.2, 540) on 1920x1080.
                if(!HintManager.instance.ContainsHint("CIRCLE_OUTLINE_1"))
                {
                    HintOptions l_circleOutlineHintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
                    l_circleOutlineHintOptions.loopAnimation = false;
                    HintManager.instance.ShowNewCircleOutlineHintAtScreenPosition("CIRCLE_OUTLINE_1", 120f, new Vector2(CameraManager.instance.screenWidth * 0.035f, CameraManager.instance.screenHeight * 0.5f), l_circleOutlineHintOptions);
                }
                _swipeRightCooldownNodule?.Cancel();
                _swipeRightCooldownNodule = Timer.WaitSeconds(0.5f, () => {
                    HintManager.instance.HideTargetHint("CIRCLE_OUTLINE_1", HintManager.HintTransitionType.NONE);
                    // The tween runs linearly from 0 to 1. Each value is reshaped by the view's
                    // swipe curve before it sets the camera_time_in progress.
                    _swipeRightTweenService.StartNewTween(0, 1, 1, EaseType.LINEAR, (p_value) => {
                        float l_value = _view.swipeRightToTimeViewAnimationCurve.Evaluate(p_value);
                        _view.SetAnimationProgress(CameraAnimations.camera_time_in, l_value);
                    }, () => {
                        // When the tween completes, the camera rewinds. Only after that rewind
                        // finishes does the 4-second pause schedule the next cycle.
                        System.Action l_callbackOnFinishRewind = () =>
                        {
                            _swipeRightCooldownNodule?.Cancel();
                            _swipeRightCooldownNodule = Timer.WaitSeconds(4f,() => {
                                StartSwipeRightTutorialAnimation();
                            });
                        };
                        _view.RewindCameraAnimation(CameraAnimations.camera_time_in, l_callbackOnFinishRewind);
                    });
                });
            });
        }

        protected void CancelSwipeRightTutorialAnimation(bool p_rewindAnimation, System.Action p_callbackFinish = null)
        {
            // The tween and both timers are stopped before any rewind, so the forward animation
            // and queued cycle steps no longer run. With p_rewindAnimation false the callback runs
            // immediately; otherwise it is handed to the rewind.
            _swipeRightTweenService.CancelTween();
            _swipeRightCooldownNodule?.Cancel();
            _timerNodule?.Cancel();
            if (p_rewindAnimation)
            {
                _view.RewindCameraAnimation(CameraAnimations.camera_time_in, p_callbackFinish);
            }
            else
            {
                p_callbackFinish?.Invoke();
            }
        }

        protected void HandleOnStrategyRightSwipeCancelMainCard()
        {
            // Clears any rewind callback held by CameraManager before starting a new rewind, whose
            // completion restarts the loop.
            CameraManager.instance.CancelCallbackFromRewind();
            CancelSwipeRightTutorialAnimation(true, StartSwipeRightTutorialAnimation);
        }

        protected void HandleOnStrategyStartRightSwipeMainCard()
        {
            // When a swipe begins, the loop stops without a rewind. The hint is hidden in case it
            // is showing during the 0.5-second window.
            CameraManager.instance.CancelCallbackFromRewind();
            CancelSwipeRightTutorialAnimation(false, null);
            HintManager.instance.HideTargetHint("CIRCLE_OUTLINE_1", HintManager.HintTransitionType.NONE);
        }

        public override Strategy.StepType GetStepType()
        {
            return Strategy.StepType.GRAPH_WAITING_FOR_SWIPE;
        }

        protected override Strategy.StepType GetNextStep()
        {
            return Strategy.StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH;
        }

        public override void Finish()
        {
            // Unsubscribes the three view events and stops both timers and the tween, so no loop
            // callback runs after the step ends.
            base.Finish();
             _view.onRightSwipeMainCard -= HandleOnStrategyRightSwipeMainCard;
            _view.onRightSwipeCancelMainCard -= HandleOnStrategyRightSwipeCancelMainCard;
            _view.onStartRightSwipeMainCard -= HandleOnStrategyStartRightSwipeMainCard;
            _timerNodule?.Cancel();
            _swipeRightCooldownNodule?.Cancel();
            _swipeRightTweenService.CancelTween();
        }
    }
}
