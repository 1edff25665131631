/*
 * Event arguments that carry one BaseCommand<T>, set in the constructor; T must be an IConvertible
 * value type.
 */
using System;

namespace Beltato.Utility {

    public class CommandCallbackEventArgs<T> : EventArgs where T : struct, IConvertible {

        public CommandCallbackEventArgs(BaseCommand<T> p_command) {
            Command = p_command;
        }

        public BaseCommand<T> Command { get; private set; }
    }

}
