using System;
using UnityEngine;

namespace Albeza
{
    /// <summary>
    /// Handle of one tween. A node can be started again by passing it to a Tween method, which is
    /// how TweenService reuses its single node; onFinish is kept across those restarts.
    /// </summary>
    public class TweenNode : BaseNode
    {
        public Action onFinish;

        internal UpdateTimeType updateTimeType { get; private set; }

        private Action<float> _applyProgress;
        private Func<float, float> _ease;
        private float _duration;
        private TweenLoopType _loopType;
        private float _elapsed;
        private bool _backwards;
        private float _lastUpdateTime;

        public TweenNode()
        {
            state = NodeState.FINISHED;
        }

        internal void Start(float p_duration, Func<float, float> p_ease, TweenLoopType p_loopType, UpdateTimeType p_updateTimeType, Action<float> p_applyProgress)
        {
            _duration = p_duration;
            _ease = p_ease;
            _loopType = p_loopType;
            updateTimeType = p_updateTimeType;
            _applyProgress = p_applyProgress;
            _elapsed = 0f;
            _backwards = false;
            _lastUpdateTime = Time.time;
            state = NodeState.PLAYING;
        }

        /// <summary>
        /// Jumps to the end value and finishes now, invoking onFinish.
        /// </summary>
        public void Anticipate()
        {
            if (state == NodeState.FINISHED)
            {
                return;
            }

            _applyProgress?.Invoke(_ease(1f));
            Finish();
        }

        /// <summary>
        /// Called once a frame by TweenModule; returns false once the node is finished.
        /// </summary>
        internal bool Update()
        {
            if (state == NodeState.PLAYING && Time.time > _lastUpdateTime)
            {
                _elapsed += Time.deltaTime;
                float __progress = _duration > 0f ? Math.Min(_elapsed / _duration, 1f) : 1f;

                _applyProgress?.Invoke(_ease(_backwards ? 1f - __progress : __progress));

                if (__progress >= 1f && state == NodeState.PLAYING)
                {
                    if (_loopType == TweenLoopType.NONE)
                    {
                        Finish();
                    }
                    else
                    {
                        // LOOP starts again from the start value, PING_PONG turns back.
                        _elapsed = 0f;
                        _backwards = _loopType == TweenLoopType.PING_PONG && !_backwards;
                    }
                }
            }
            _lastUpdateTime = Time.time;

            return state != NodeState.FINISHED;
        }

        private void Finish()
        {
            state = NodeState.FINISHED;
            onFinish?.Invoke();
        }
    }
}
