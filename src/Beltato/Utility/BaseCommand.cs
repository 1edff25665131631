using System;

namespace Beltato.Utility {

    /// <summary>
    /// One step that a CommandQuery runs. Execute starts the work and returns the command's type;
    /// the step ends when the subclass calls Finish or Stop, at once or from a later callback.
    /// Only the first of the two counts.
    /// </summary>
    public abstract class BaseCommand<T> where T : struct, IConvertible {

        public event EventHandler<CommandCallbackEventArgs<T>> onFinish;
        public event EventHandler<CommandCallbackEventArgs<T>> onStop;

        private bool _isExecuting;
        private bool _hasEnded;
        private EventHandler<CommandCallbackEventArgs<T>> _pendingEnd;

        public BaseCommand(T p_commandType) {
            CommandType = p_commandType;
        }

        /// <summary>
        /// The ctor's type until Execute runs, then the type Execute returned.
        /// </summary>
        public T CommandType { get; private set; }

        public virtual T Execute() {
            Finish();
            return CommandType;
        }

        /// <summary>
        /// Runs Execute; a Finish or Stop called inside it is raised once Execute has returned, so
        /// the handlers always see the returned type.
        /// </summary>
        public void Run() {
            _isExecuting = true;
            CommandType = Execute();
            _isExecuting = false;

            if (_pendingEnd != null) {
                EventHandler<CommandCallbackEventArgs<T>> __pendingEnd = _pendingEnd;
                _pendingEnd = null;
                __pendingEnd(this, new CommandCallbackEventArgs<T>(this));
            }
        }

        protected void Finish() {
            End(onFinish);
        }

        protected void Stop() {
            End(onStop);
        }

        private void End(EventHandler<CommandCallbackEventArgs<T>> p_handler) {
            if (_hasEnded) {
                return;
            }
            _hasEnded = true;

            if (_isExecuting) {
                _pendingEnd = p_handler ?? delegate { };
                return;
            }

            p_handler?.Invoke(this, new CommandCallbackEventArgs<T>(this));
        }
    }

}
