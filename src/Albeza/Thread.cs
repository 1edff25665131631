/*
 * Runs a callback on a thread-pool task and queues its finish callback for the main thread. The
 * worker adds its node and finish callback to a locked list once the work ends, even when it
 * threw. RunFinishedThreads snapshots that list under the lock and invokes each callback outside
 * it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using CalraRia;

namespace Albeza
{
    /// <summary>
    /// Runs work off the main thread and its finish callback back on the main loop (GameCore's next
    /// Update after the work ends).
    /// </summary>
    public static class Thread
    {
        private static readonly List<KeyValuePair<ThreadNode, Action>> _listFinished = new List<KeyValuePair<ThreadNode, Action>>();

        public static ThreadNode StartThread(Action p_callbackUpdate, Action p_callbackFinish)
        {
            GameCore.Ensure();
            ThreadNode __node = new ThreadNode();

            Task.Run(() =>
            {
                try
                {
                    p_callbackUpdate?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                lock (_listFinished)
                {
                    _listFinished.Add(new KeyValuePair<ThreadNode, Action>(__node, p_callbackFinish));
                }
            });

            return __node;
        }

        internal static void RunFinishedThreads()
        {
            KeyValuePair<ThreadNode, Action>[] __finished;
            lock (_listFinished)
            {
                // Copying and clearing under the lock lets workers keep adding entries while the
                // callbacks run. Work started from a callback is picked up on a later call.
                __finished = _listFinished.ToArray();
                _listFinished.Clear();
            }

            foreach (var __pair in __finished)
            {
                // A node that is already finished is skipped, so its finish callback does not run.
                if (__pair.Key.state != NodeState.FINISHED)
                {
                    __pair.Key.state = NodeState.FINISHED;
                    __pair.Value?.Invoke();
                }
            }
        }
    }
}
