using System.Collections.Generic;
using Albeza;

namespace CalraRia
{
    /// <summary>
    /// Holds the running tween nodes of Albeza.Tween; GameCore updates them in the loop each node
    /// asked for (LATE_UPDATE in LateUpdate, every other type in Update).
    /// </summary>
    public class TweenModule
    {
        public static readonly TweenModule instance = new TweenModule();

        private readonly List<TweenNode> _listNodes = new List<TweenNode>();

        /// <summary>
        /// Cancels every running tween.
        /// </summary>
        public void ClearAllNodes()
        {
            foreach (TweenNode __node in _listNodes.ToArray())
            {
                __node.Cancel();
            }
            _listNodes.Clear();
        }

        internal void AddNode(TweenNode p_node)
        {
            if (!_listNodes.Contains(p_node))
            {
                _listNodes.Add(p_node);
            }
        }

        internal void UpdateNodes(UpdateTimeType p_updateTimeType)
        {
            foreach (TweenNode __node in _listNodes.ToArray())
            {
                bool __isLate = __node.updateTimeType == UpdateTimeType.LATE_UPDATE;
                if (__isLate == (p_updateTimeType == UpdateTimeType.LATE_UPDATE) && !__node.Update())
                {
                    _listNodes.Remove(__node);
                }
            }
        }
    }
}
