namespace Albeza
{
    /// <summary>
    /// State shared by the timer, tween and sound nodes: playing, paused, or finished for good.
    /// </summary>
    public abstract class BaseNode
    {
        public NodeState state { get; protected set; } = NodeState.PLAYING;

        /// <summary>
        /// Ends the node without its finish callback.
        /// </summary>
        public virtual void Cancel()
        {
            state = NodeState.FINISHED;
        }

        public void Pause()
        {
            if (state == NodeState.PLAYING)
            {
                state = NodeState.PAUSED;
            }
        }

        public void Resume()
        {
            if (state == NodeState.PAUSED)
            {
                state = NodeState.PLAYING;
            }
        }
    }
}
