/*
 * Runs one tween at a time for floats, vectors, colors or rotations. Each overload cancels the
 * running tween, starts a new one through Tween and then attaches the finish callback. Most
 * overloads reuse the single TweenNode held in _node by passing it into Tween. The AnimationCurve
 * overload instead replaces _node with the node that Tween returns. Cancel, pause, resume and
 * anticipate all act on whatever node is currently held.
 */
using System;
using UnityEngine;

namespace Albeza.TweenService
{
    public class TweenService : ITweenService
    {
        /// <summary>
        /// Created up front so that the overloads which fill an existing node always have one to
        /// fill.
        /// </summary>
        private TweenNode _node = new TweenNode();

        public void StartNewTween(float p_startValue, float p_endValue, float p_duration, EaseType p_easeType, Action<float> p_callbackUpdate, Action p_callbackFinish = null, TweenLoopType p_tweenLoopType = TweenLoopType.NONE, UpdateTimeType p_updateType = UpdateTimeType.UPDATE)
        {
            CancelTween();
            Tween.FloatTo(_node, p_startValue, p_endValue, p_duration, p_easeType, true, p_tweenLoopType, p_updateType, p_callbackUpdate);
            // Assigned after the tween is started. A null argument clears any finish callback left
            // on this reused node by an earlier tween.
            _node.onFinish = p_callbackFinish;
        }

        public void StartNewTween(float p_startValue, float p_endValue, float p_duration, AnimationCurve p_animationCurve, Action<float> p_callbackUpdate, Action p_callbackFinish = null)
        {
            CancelTween();
            // This is the only overload that swaps _node for a node produced by Tween rather than
            // refilling the existing one.
            _node = Tween.FloatTo(p_startValue, p_endValue, p_duration, p_animationCurve, true, p_callbackUpdate);
            _node.onFinish = p_callbackFinish;
        }

        public void StartNewTween(Vector2 p_startValue, Vector2 p_endValue, float p_duration, EaseType p_easeType, Action<Vector2> p_callbackUpdate, Action p_callbackFinish = null)
        {
            CancelTween();
            Tween.Vector2To(_node, p_startValue, p_endValue, p_duration, p_easeType, p_callbackUpdate);
            _node.onFinish = p_callbackFinish;
        }

        /// <summary>
        /// Same as the previous Vector2 overload, except the caller also picks the update time
        /// type.
        /// </summary>
        public void StartNewTween(Vector2 p_startValue, Vector2 p_endValue, float p_duration, EaseType p_easeType, UpdateTimeType p_updateType, Action<Vector2> p_callbackUpdate, Action p_callbackFinish = null)
        {
            CancelTween();
            Tween.Vector2To(_node, p_startValue, p_endValue, p_duration, p_easeType, true, p_updateType, TweenLoopType.NONE, p_callbackUpdate);
            _node.onFinish = p_callbackFinish;
        }

        public void StartNewTween(Vector3 p_startValue, Vector3 p_endValue, float p_duration, EaseType p_easeType, Action<Vector3> p_callbackUpdate, Action p_callbackFinish = null)
        {
            CancelTween();
            Tween.Vector3To(_node, p_startValue, p_endValue, p_duration, p_easeType, p_callbackUpdate);
            _node.onFinish = p_callbackFinish;
        }

        public void StartNewTween(Color p_startValue, Color p_endValue, float p_duration, EaseType p_easeType, Action<Color> p_callbackUpdate, Action p_callbackFinish = null)
        {
            CancelTween();
            Tween.ColorTo(_node, p_startValue, p_endValue, p_duration, p_easeType, p_callbackUpdate);
            _node.onFinish = p_callbackFinish;
        }

        public void StartNewTween(Quaternion p_startValue, Quaternion p_endValue, float p_duration, EaseType p_easeType, Action<Quaternion> p_callbackUpdate, Action p_callbackFinish = null)
        {
            CancelTween();
            Tween.QuaternionTo(_node, p_startValue, p_endValue, p_duration, p_easeType, p_callbackUpdate);
            _node.onFinish = p_callbackFinish;
        }

        public void CancelTween()
        {
            // The null-conditional skips the call when _node is null, for example if Tween.FloatTo
            // returned null in the curve overload.
            _node?.Cancel();
        }

        public void PauseTween()
        {
            _node?.Pause();
        }

        public void ResumeTween()
        {
            _node?.Resume();
        }

        public void AnticipateTween()
        {
            _node?.Anticipate();
        }
    }
}
