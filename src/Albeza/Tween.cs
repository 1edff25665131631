/*
 * Starts tweens by preparing a TweenNode and handing it to TweenModule, which steps it each frame.
 * The node runs a linear progress through an ease function, and the wrapper built here turns the
 * eased progress into the caller's float, vector, colour or rotation. Every start method ends in
 * StartNode, which ensures GameCore's loop before registering the node.
 */
using System;
using UnityEngine;
using CalraRia;

namespace Albeza
{
    /// <summary>
    /// Tweens a value from a start to an end over a duration, calling back with the eased value on
    /// each frame of GameCore's loop. The nodes live in CalraRia.TweenModule.
    /// </summary>
    public static class Tween
    {
        public static TweenNode FloatTo(float p_startValue, float p_endValue, float p_duration, EaseType p_easeType, Action<float> p_callbackUpdate)
        {
            // Shorthand for a fresh node that runs once, with no loop, on UPDATE timing.
            return FloatTo(new TweenNode(), p_startValue, p_endValue, p_duration, p_easeType, true, TweenLoopType.NONE, UpdateTimeType.UPDATE, p_callbackUpdate);
        }

        /// <summary>
        /// The game never changes the time scale, so p_useDeltaTime makes no difference.
        /// </summary>
        public static TweenNode FloatTo(TweenNode p_node, float p_startValue, float p_endValue, float p_duration, EaseType p_easeType, bool p_useDeltaTime, TweenLoopType p_tweenLoopType, UpdateTimeType p_updateTimeType, Action<float> p_callbackUpdate)
        {
            // The wrapper maps eased progress p to start + (end - start) * p, so 10 to 20 at p =
            // 0.75 yields 17.5; eases that overshoot go past the end value.
            return StartNode(p_node, p_duration, GetEaseFunction(p_easeType), p_tweenLoopType, p_updateTimeType,
                             (float p_value) => p_callbackUpdate?.Invoke(p_startValue + (p_endValue - p_startValue) * p_value));
        }

        /// <summary>
        /// The curve, read from 0 to 1, replaces the ease.
        /// </summary>
        public static TweenNode FloatTo(float p_startValue, float p_endValue, float p_duration, AnimationCurve p_animationCurve, bool p_useDeltaTime, Action<float> p_callbackUpdate)
        {
            // Curve values are used as they come, with no clamp, so a curve that does not end at 1
            // leaves the final value short of or past p_endValue.
            return StartNode(new TweenNode(), p_duration, p_animationCurve.Evaluate, TweenLoopType.NONE, UpdateTimeType.UPDATE,
                             (float p_value) => p_callbackUpdate?.Invoke(p_startValue + (p_endValue - p_startValue) * p_value));
        }

        public static TweenNode Vector2To(TweenNode p_node, Vector2 p_startValue, Vector2 p_endValue, float p_duration, EaseType p_easeType, Action<Vector2> p_callbackUpdate)
        {
            // This overload takes UpdateTimeType before TweenLoopType, the reverse of the FloatTo
            // overload.
            return Vector2To(p_node, p_startValue, p_endValue, p_duration, p_easeType, true, UpdateTimeType.UPDATE, TweenLoopType.NONE, p_callbackUpdate);
        }

        public static TweenNode Vector2To(TweenNode p_node, Vector2 p_startValue, Vector2 p_endValue, float p_duration, EaseType p_easeType, bool p_useDeltaTime, UpdateTimeType p_updateTimeType, TweenLoopType p_tweenLoopType, Action<Vector2> p_callbackUpdate)
        {
            return StartNode(p_node, p_duration, GetEaseFunction(p_easeType), p_tweenLoopType, p_updateTimeType,
                             (float p_value) => p_callbackUpdate?.Invoke(p_startValue + (p_endValue - p_startValue) * p_value));
        }

        /// <summary>
        /// Vector3To, ColorTo and QuaternionTo always run once, with no loop, on UPDATE timing.
        /// </summary>
        public static TweenNode Vector3To(TweenNode p_node, Vector3 p_startValue, Vector3 p_endValue, float p_duration, EaseType p_easeType, Action<Vector3> p_callbackUpdate)
        {
            return StartNode(p_node, p_duration, GetEaseFunction(p_easeType), TweenLoopType.NONE, UpdateTimeType.UPDATE,
                             (float p_value) => p_callbackUpdate?.Invoke(p_startValue + (p_endValue - p_startValue) * p_value));
        }

        public static TweenNode ColorTo(TweenNode p_node, Color p_startValue, Color p_endValue, float p_duration, EaseType p_easeType, Action<Color> p_callbackUpdate)
        {
            // Each channel, alpha included, is interpolated on its own; fading alpha from 1 to 0
            // gives 0.75 at p = 0.25.
            return StartNode(p_node, p_duration, GetEaseFunction(p_easeType), TweenLoopType.NONE, UpdateTimeType.UPDATE,
                             (float p_value) => p_callbackUpdate?.Invoke(new Color(p_startValue.r + (p_endValue.r - p_startValue.r) * p_value,
                                                                                  p_startValue.g + (p_endValue.g - p_startValue.g) * p_value,
                                                                                  p_startValue.b + (p_endValue.b - p_startValue.b) * p_value,
                                                                                  p_startValue.a + (p_endValue.a - p_startValue.a) * p_value)));
        }

        public static TweenNode QuaternionTo(TweenNode p_node, Quaternion p_startValue, Quaternion p_endValue, float p_duration, EaseType p_easeType, Action<Quaternion> p_callbackUpdate)
        {
            return StartNode(p_node, p_duration, GetEaseFunction(p_easeType), TweenLoopType.NONE, UpdateTimeType.UPDATE,
                             (float p_value) => p_callbackUpdate?.Invoke(Nlerp(p_startValue, p_endValue, p_value)));
        }

        /// <summary>
        /// Cancels every running tween.
        /// </summary>
        public static void ClearAllNodes()
        {
            TweenModule.instance.ClearAllNodes();
        }

        private static TweenNode StartNode(TweenNode p_node, float p_duration, Func<float, float> p_ease, TweenLoopType p_loopType, UpdateTimeType p_updateTimeType, Action<float> p_applyProgress)
        {
            GameCore.Ensure();
            p_node.Start(p_duration, p_ease, p_loopType, p_updateTimeType, p_applyProgress);
            TweenModule.instance.AddNode(p_node);
            return p_node;
        }

        /// <summary>
        /// Maps a linear progress from 0 to 1 to the eased one; every curve starts at 0 and ends at 1.
        /// </summary>
        internal static Func<float, float> GetEaseFunction(EaseType p_easeType)
        {
            // Any EaseType without a case here falls back to linear.
            switch (p_easeType)
            {
                // For example, t = 0.5 gives 0.25 with QUAD_IN and 0.75 with QUAD_OUT.
                case EaseType.QUAD_IN: return t => t * t;
                case EaseType.QUAD_OUT: return t => t * (2f - t);
                // The two halves meet at t = 0.5, where both give 0.5; the cubic and quartic
                // in-out forms below split the same way.
                case EaseType.QUAD_IN_OUT: return t => t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
                case EaseType.CUBIC_IN: return t => t * t * t;
                case EaseType.CUBIC_OUT: return t => (t - 1f) * (t - 1f) * (t - 1f) + 1f;
                case EaseType.CUBIC_IN_OUT: return t => t < 0.5f ? 4f * t * t * t : 1f + 4f * (t - 1f) * (t - 1f) * (t - 1f);
                case EaseType.QUART_IN_OUT: return t => t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (t - 1f) * (t - 1f) * (t - 1f) * (t - 1f);
                case EaseType.SINE_OUT: return t => MathF.Sin(t * MathF.PI / 2f);
                case EaseType.BOUNCE_OUT: return BounceOut;
                // The ends are pinned because the formula gives 0 at t = 0 but about 1.0005 at t =
                // 1.
                case EaseType.ELASTIC_OUT: return t => t <= 0f ? 0f : t >= 1f ? 1f : MathF.Pow(2f, -10f * t) * MathF.Sin((t * 10f - 0.75f) * 2f * MathF.PI / 3f) + 1f;
                // This curve is not clamped: it gives exactly 0 and 1 at the ends, but rises past
                // 1 near the end, to about 1.004 at t = 0.9.
                case EaseType.SPRING: return t => (MathF.Sin(t * MathF.PI * (0.2f + 2.5f * t * t * t)) * MathF.Pow(1f - t, 2.2f) + t) * (1f + 1.2f * (1f - t));
                default: return t => t;
            }
        }

        /// <summary>
        /// Normalized linear interpolation along the shorter way between two rotations.
        /// </summary>
        private static Quaternion Nlerp(Quaternion p_from, Quaternion p_to, float p_t)
        {
            // A negative dot product would send the blend the long way round; negating p_to, which
            // is the same rotation, takes the shorter way.
            float __sign = p_from.x * p_to.x + p_from.y * p_to.y + p_from.z * p_to.z + p_from.w * p_to.w < 0f ? -1f : 1f;
            Quaternion __q = new Quaternion(p_from.x + (__sign * p_to.x - p_from.x) * p_t, p_from.y + (__sign * p_to.y - p_from.y) * p_t,
                                            p_from.z + (__sign * p_to.z - p_from.z) * p_t, p_from.w + (__sign * p_to.w - p_from.w) * p_t);
            float __length = MathF.Sqrt(__q.x * __q.x + __q.y * __q.y + __q.z * __q.z + __q.w * __q.w);
            // Example: identity to 90 degrees about z at t = 0.5 blends to (0, 0, 0.354, 0.854),
            // whose length is 0.924, giving (0, 0, 0.383, 0.924), which is 45 degrees about z.
            return __length > 0f ? new Quaternion(__q.x / __length, __q.y / __length, __q.z / __length, __q.w / __length) : p_to;
        }

        private static float BounceOut(float p_t)
        {
            // The curve is four parabolas with breaks at 1/2.75, 2/2.75 and 2.5/2.75; since 2.75
            // squared is 7.5625, the first reaches exactly 1 at its break.
            if (p_t < 1f / 2.75f)
            {
                return 7.5625f * p_t * p_t;
            }
            if (p_t < 2f / 2.75f)
            {
                // Each later arc is centred in its segment and touches 1 at both of its ends,
                // dipping to 0.75, then 0.9375, then 0.984375.
                p_t -= 1.5f / 2.75f;
                return 7.5625f * p_t * p_t + 0.75f;
            }
            if (p_t < 2.5f / 2.75f)
            {
                p_t -= 2.25f / 2.75f;
                return 7.5625f * p_t * p_t + 0.9375f;
            }
            p_t -= 2.625f / 2.75f;
            // At t = 1, p_t is 0.125/2.75, which adds 0.015625 and ends the curve at exactly 1.
            return 7.5625f * p_t * p_t + 0.984375f;
        }
    }
}
