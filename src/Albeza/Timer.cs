using System;
using System.Collections.Generic;
using CalraRia;

namespace Albeza
{
    /// <summary>
    /// Waits driven by GameCore's frame loop: a callback runs once its seconds or frames have passed,
    /// unless its TimerNode was cancelled.
    /// </summary>
    public static class Timer
    {
        private static readonly List<TimerNode> _listNodes = new List<TimerNode>();

        public static TimerNode WaitSeconds(float p_seconds, Action p_callback)
        {
            return WaitSeconds(p_seconds, false, 1, true, p_callback);
        }

        /// <summary>
        /// With p_loop the callback runs every p_seconds, p_loopCount times. The game never changes
        /// the time scale, so scaled and unscaled time are the same (p_useScaleTime).
        /// </summary>
        public static TimerNode WaitSeconds(float p_seconds, bool p_loop, int p_loopCount, bool p_useScaleTime, Action p_callback)
        {
            return AddNode(new TimerNode(p_seconds, false, p_loop, p_loopCount, p_callback));
        }

        public static TimerNode WaitFrames(int p_frames, Action p_callback)
        {
            return AddNode(new TimerNode(p_frames, true, false, 1, p_callback));
        }

        /// <summary>
        /// Cancels every running wait.
        /// </summary>
        public static void ClearAllNodes()
        {
            foreach (TimerNode __node in _listNodes.ToArray())
            {
                __node.Cancel();
            }
            _listNodes.Clear();
        }

        internal static void UpdateNodes()
        {
            // Nodes added by a callback wait for the next frame.
            foreach (TimerNode __node in _listNodes.ToArray())
            {
                if (!__node.Update())
                {
                    _listNodes.Remove(__node);
                }
            }
        }

        private static TimerNode AddNode(TimerNode p_node)
        {
            GameCore.Ensure();
            _listNodes.Add(p_node);
            return p_node;
        }
    }
}
