/*
 * Drives one TimerNode at a time. Each StartNewTimer overload cancels the held timer before
 * replacing it with a new one from Timer. Pause, resume and anticipate act on that node and do
 * nothing before the first start.
 */
using System;

namespace Albeza.TimerService
{
    public class TimerService : ITimerService
    {
        private TimerNode _node;

        public void StartNewTimer(float p_seconds, Action p_callback)
        {
            CancelTimer();
            // Only the newest node is kept, so the earlier timer can no longer be reached through
            // this service.
            _node = Timer.WaitSeconds(p_seconds, p_callback);
        }

        public void StartNewTimer(int p_frames, Action p_callback)
        {
            CancelTimer();
            _node = Timer.WaitFrames(p_frames, p_callback);
        }

        public void StartNewTimer(float p_seconds, bool p_useScaleTime, Action p_callback)
        {
            CancelTimer();
            // Unlike the other overloads, this one passes the caller's scaled-time choice on to
            // Timer.WaitSeconds.
            _node = Timer.WaitSeconds(p_seconds, false, 1, p_useScaleTime, p_callback);
        }

        public void CancelTimer()
        {
            // Cancel leaves _node assigned, so later pause, resume or anticipate calls still reach
            // the cancelled node.
            if (_node != null)
            {
                _node.Cancel();
            }
        }

        public void PauseTimer()
        {
            if (_node != null)
            {
                _node.Pause();
            }
        }

        public void ResumeTimer()
        {
            if (_node != null)
            {
                _node.Resume();
            }
        }

        public void AnticipateTimer()
        {
            if (_node != null)
            {
                _node.Anticipate();
            }
        }
    }
}
