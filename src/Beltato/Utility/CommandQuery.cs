using System;
using System.Collections.Generic;

namespace Beltato.Utility {

    /// <summary>
    /// Runs its commands one at a time, in the order added. When a command finishes it leaves the
    /// query, onCommandFinish gets its type and the next one starts; when a command stops,
    /// onCommandStop gets its type and the commands still queued are dropped.
    /// </summary>
    public class CommandQuery<T> where T : struct, IConvertible {

        public event Action<T> onCommandFinish;
        public event Action<T> onCommandStop;

        private readonly List<BaseCommand<T>> _listCommands = new List<BaseCommand<T>>();
        private BaseCommand<T> _runningCommand;

        /// <summary>
        /// The commands not yet finished, the running one included.
        /// </summary>
        public int count {
            get { return _listCommands.Count; }
        }

        public void AddCommand(BaseCommand<T> p_command) {
            _listCommands.Add(p_command);
            RunNextCommand();
        }

        /// <summary>
        /// Drops every command and handler; a running one may still end, but is no longer heard.
        /// Each owner subscribes its handlers again after clearing.
        /// </summary>
        public void ClearQuery() {
            onCommandFinish = null;
            onCommandStop = null;
            if (_runningCommand != null) {
                _runningCommand.onFinish -= Command_OnFinish;
                _runningCommand.onStop -= Command_OnStop;
                _runningCommand = null;
            }
            _listCommands.Clear();
        }

        /// <summary>
        /// Stops the queries without calling onCommandStop: the refresh was cancelled by its
        /// owner, not failed.
        /// </summary>
        public void StopQueries() {
            ClearQuery();
        }

        private void RunNextCommand() {
            if (_runningCommand != null || _listCommands.Count == 0) {
                return;
            }

            _runningCommand = _listCommands[0];
            _runningCommand.onFinish += Command_OnFinish;
            _runningCommand.onStop += Command_OnStop;
            _runningCommand.Run();
        }

        private void Command_OnFinish(object p_sender, CommandCallbackEventArgs<T> p_eventArgs) {
            EndCommand(p_eventArgs.Command);
            onCommandFinish?.Invoke(p_eventArgs.Command.CommandType);
            RunNextCommand();
        }

        private void Command_OnStop(object p_sender, CommandCallbackEventArgs<T> p_eventArgs) {
            EndCommand(p_eventArgs.Command);
            _listCommands.Clear();
            onCommandStop?.Invoke(p_eventArgs.Command.CommandType);
        }

        private void EndCommand(BaseCommand<T> p_command) {
            p_command.onFinish -= Command_OnFinish;
            p_command.onStop -= Command_OnStop;
            _listCommands.Remove(p_command);
            _runningCommand = null;
        }
    }

}
