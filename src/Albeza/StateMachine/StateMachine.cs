/*
 * Holds one current state. Each switch disables the old state, builds the next from the given
 * factory and listens for that state's own switch requests.
 */
using System;

namespace Albeza.StateMachine
{
    public abstract class StateMachine
    {
        protected State _currentState;

        public virtual void ChangeState(Func<State> p_funcStateChange)
        {
            DisableCurrentState();
            _currentState = p_funcStateChange?.Invoke();
            // Subscribing here lets the new state trigger the next switch itself through
            // State.ChangeState.
            _currentState.onChangeState += ChangeState;
        }

        public virtual void DisableCurrentState()
        {
            _currentState?.OnDisable();
            _currentState = null;
        }
    }
}
