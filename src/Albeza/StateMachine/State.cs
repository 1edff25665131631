/*
 * Base for a state that asks its owner to switch by raising onChangeState with a factory for the
 * next state.
 */
using System;

namespace Albeza.StateMachine
{
    public abstract class State
    {
        public event Action<Func<State>> onChangeState;

        public abstract void OnDisable();

        protected void ChangeState(Func<State> p_funcStateChange)
        {
            onChangeState?.Invoke(p_funcStateChange);
        }
    }
}
