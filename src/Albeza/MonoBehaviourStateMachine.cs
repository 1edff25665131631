using System;
using System.Collections.Generic;
using UnityEngine;

namespace Albeza
{
    /// <summary>
    /// State machine whose states are the MonoBehaviourState components under it, one per state
    /// type. It starts in no state; the first ChangeToState enables a state.
    /// </summary>
    public abstract class MonoBehaviourStateMachine<TStateType> : MonoBehaviour where TStateType : Enum
    {
        private readonly Dictionary<TStateType, MonoBehaviourState<TStateType>> _dictStates = new Dictionary<TStateType, MonoBehaviourState<TStateType>>();
        private MonoBehaviourState<TStateType> _currentState;

        /// <summary>
        /// Finds the states under this object, inactive ones too, and initializes each.
        /// </summary>
        public virtual void StateMachineInitialize()
        {
            _dictStates.Clear();
            foreach (MonoBehaviourState<TStateType> __state in GetComponentsInChildren<MonoBehaviourState<TStateType>>(true))
            {
                _dictStates[__state.GetStateType()] = __state;
                __state.StateInitialize();
            }
        }

        public MonoBehaviourState<TStateType> GetState(TStateType p_stateType)
        {
            _dictStates.TryGetValue(p_stateType, out MonoBehaviourState<TStateType> __state);
            return __state;
        }

        /// <summary>
        /// Disables the current state, then enables the new one with the type of the state it
        /// comes from (its own type when there was none).
        /// </summary>
        public MonoBehaviourState<TStateType> ChangeToState(TStateType p_toState, params object[] p_args)
        {
            MonoBehaviourState<TStateType> __previousState = _currentState;
            __previousState?.StateOnDisable();

            _currentState = GetState(p_toState);
            _currentState?.StateOnEnable(__previousState != null ? __previousState.GetStateType() : p_toState, p_args);
            return _currentState;
        }
    }
}
