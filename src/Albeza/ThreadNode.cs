namespace Albeza
{
    /// <summary>
    /// Handle of a job started by Thread.StartThread. Cancel keeps the finish callback from running;
    /// the work already started on the worker thread runs to its end.
    /// </summary>
    public class ThreadNode
    {
        public NodeState state { get; internal set; } = NodeState.PLAYING;

        public void Cancel()
        {
            state = NodeState.FINISHED;
        }
    }
}
