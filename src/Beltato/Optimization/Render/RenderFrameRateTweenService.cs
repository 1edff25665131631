/*
 * Decorates an ITweenService so that every tween update also keeps rendering at full rate. Each
 * StartNewTween overload stores the caller's update callback in a field for its value type and
 * hands the base service the matching HandleTweenUpdate instead. On each update, that handler asks
 * the render controller for a frame and then forwards the value. Finish callbacks and loop and
 * time settings pass straight through to the base.
 */
using System;
using UnityEngine;
using Albeza;
using Albeza.TweenService;

namespace Beltato.Optimization.Render {
    public class RenderFrameRateTweenService : ITweenService {

        private readonly ITweenService _base;
        private readonly IRenderFrameRateController _renderFrameRateController;

        /// <summary>
        /// One stored callback per value type: a later tween of the same type on this instance
        /// replaces it, and every update of that type the base reports from then on goes to the
        /// newer callback.
        /// </summary>
        private Action<float> _callbackUpdateFloat;
        private Action<Vector2> _callbackUpdateVector2;
        private Action<Vector3> _callbackUpdateVector3;
        private Action<Color> _callbackUpdateColor;
        private Action<Quaternion> _callbackUpdateQuaternion;

        public RenderFrameRateTweenService(ITweenService p_base, IRenderFrameRateController p_renderFrameRateController) {
            _base = p_base;
            _renderFrameRateController = p_renderFrameRateController;
        }

        /// <summary>
        /// The control methods forward unchanged and raise no render activation themselves; only
        /// update callbacks do.
        /// </summary>
        public void AnticipateTween() {
            _base.AnticipateTween();
        }

        /// <summary>
        /// Cancelling leaves the stored callbacks in place; only the next StartNewTween of the same
        /// type replaces them.
        /// </summary>
        public void CancelTween() {
            _base.CancelTween();
        }

        public void PauseTween() {
            _base.PauseTween();
        }

        public void ResumeTween() {
            _base.ResumeTween();
        }

        public void StartNewTween(float p_startValue, float p_endValue, float p_duration, EaseType p_easeType, Action<float> p_callbackUpdate, Action p_callbackFinish = null, TweenLoopType p_tweenLoopType = TweenLoopType.NONE, UpdateTimeType p_updateTimeType = UpdateTimeType.UPDATE) {
            _callbackUpdateFloat = p_callbackUpdate;
            // C# picks the HandleTweenUpdate overload that matches the base parameter's delegate
            // type, here Action<float>.
            _base.StartNewTween(p_startValue, p_endValue, p_duration, p_easeType, HandleTweenUpdate, p_callbackFinish, p_tweenLoopType, p_updateTimeType);
        }

        /// <summary>
        /// The AnimationCurve overload forwards no loop or update-time settings.
        /// </summary>
        public void StartNewTween(float p_startValue, float p_endValue, float p_duration, AnimationCurve p_animationCurve, Action<float> p_callbackUpdate, Action p_callbackFinish = null) {
            _callbackUpdateFloat = p_callbackUpdate;
            _base.StartNewTween(p_startValue, p_endValue, p_duration, p_animationCurve, HandleTweenUpdate, p_callbackFinish);
        }

        public void StartNewTween(Vector2 p_startValue, Vector2 p_endValue, float p_duration, EaseType p_easeType, Action<Vector2> p_callbackUpdate, Action p_callbackFinish = null) {
            _callbackUpdateVector2 = p_callbackUpdate;
            _base.StartNewTween(p_startValue, p_endValue, p_duration, p_easeType, HandleTweenUpdate, p_callbackFinish);
        }

        public void StartNewTween(Vector2 p_startValue, Vector2 p_endValue, float p_duration, EaseType p_easeType, UpdateTimeType p_updateMode, Action<Vector2> p_callbackUpdate, Action p_callbackFinish = null) {
            _callbackUpdateVector2 = p_callbackUpdate;
            _base.StartNewTween(p_startValue, p_endValue, p_duration, p_easeType, p_updateMode, HandleTweenUpdate, p_callbackFinish);
        }

        public void StartNewTween(Vector3 p_startValue, Vector3 p_endValue, float p_duration, EaseType p_easeType, Action<Vector3> p_callbackUpdate, Action p_callbackFinish = null) {
            _callbackUpdateVector3 = p_callbackUpdate;
            _base.StartNewTween(p_startValue, p_endValue, p_duration, p_easeType, HandleTweenUpdate, p_callbackFinish);
        }

        public void StartNewTween(Color p_startValue, Color p_endValue, float p_duration, EaseType p_easeType, Action<Color> p_callbackUpdate, Action p_callbackFinish = null) {
            _callbackUpdateColor = p_callbackUpdate;
            _base.StartNewTween(p_startValue, p_endValue, p_duration, p_easeType, HandleTweenUpdate, p_callbackFinish);
        }

        public void StartNewTween(Quaternion p_startValue, Quaternion p_endValue, float p_duration, EaseType p_easeType, Action<Quaternion> p_callbackUpdate, Action p_callbackFinish = null) {
            _callbackUpdateQuaternion = p_callbackUpdate;
            _base.StartNewTween(p_startValue, p_endValue, p_duration, p_easeType, HandleTweenUpdate, p_callbackFinish);
        }

        private void HandleTweenUpdate(float p_value) {
            // Runs before the caller's callback, and even when that callback is null, so a tween
            // without an update callback still raises the render rate at each step.
            _renderFrameRateController.ActivateForFrames();
            _callbackUpdateFloat?.Invoke(p_value);
        }

        private void HandleTweenUpdate(Vector2 p_value) {
            _renderFrameRateController.ActivateForFrames();
            _callbackUpdateVector2?.Invoke(p_value);
        }

        private void HandleTweenUpdate(Vector3 p_value) {
            _renderFrameRateController.ActivateForFrames();
            _callbackUpdateVector3?.Invoke(p_value);
        }

        private void HandleTweenUpdate(Color p_value) {
            _renderFrameRateController.ActivateForFrames();
            _callbackUpdateColor?.Invoke(p_value);
        }

        private void HandleTweenUpdate(Quaternion p_value) {
            _renderFrameRateController.ActivateForFrames();
            _callbackUpdateQuaternion?.Invoke(p_value);
        }
    }
}
