using System;
using UnityEngine;

namespace Albeza
{
    /// <summary>
    /// Handle of one wait started by Timer.WaitSeconds or Timer.WaitFrames. The frame it is created
    /// in does not count, so WaitFrames(1, ...) fires on the next frame.
    /// </summary>
    public class TimerNode : BaseNode
    {
        private readonly Action _callback;
        private readonly bool _countFrames;
        private readonly float _duration;
        private readonly bool _loop;
        private int _loopsLeft;
        private float _elapsed;
        private float _lastUpdateTime;

        internal TimerNode(float p_duration, bool p_countFrames, bool p_loop, int p_loopCount, Action p_callback)
        {
            _duration = p_duration;
            _countFrames = p_countFrames;
            _loop = p_loop;
            _loopsLeft = p_loopCount;
            _callback = p_callback;
            _lastUpdateTime = Time.time;
        }

        /// <summary>
        /// Invokes the callback now and ends the wait, as if its time had run out.
        /// </summary>
        public void Anticipate()
        {
            if (state == NodeState.FINISHED)
            {
                return;
            }

            state = NodeState.FINISHED;
            _callback?.Invoke();
        }

        /// <summary>
        /// Called once a frame by Timer.UpdateNodes; returns false once the node is finished.
        /// </summary>
        internal bool Update()
        {
            // A frame is counted once, and not in the frame that created the node.
            if (state == NodeState.PLAYING && Time.time > _lastUpdateTime)
            {
                _elapsed += _countFrames ? 1f : Time.deltaTime;

                if (_elapsed >= _duration)
                {
                    if (_loop && --_loopsLeft > 0)
                    {
                        _elapsed -= _duration;
                    }
                    else
                    {
                        state = NodeState.FINISHED;
                    }
                    _callback?.Invoke();
                }
            }
            _lastUpdateTime = Time.time;

            return state != NodeState.FINISHED;
        }
    }
}
