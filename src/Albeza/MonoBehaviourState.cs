using System;
using UnityEngine;

namespace Albeza
{
    /// <summary>
    /// A state of a MonoBehaviourStateMachine, identified by the value GetStateType returns.
    /// </summary>
    public abstract class MonoBehaviourState<TStateType> : MonoBehaviour where TStateType : Enum
    {
        public virtual void StateInitialize() { }

        /// <summary>
        /// Called when the machine changes to this state, with the state it leaves and the
        /// arguments given to ChangeToState.
        /// </summary>
        public virtual void StateOnEnable(TStateType p_fromStateType, params object[] p_enableParameter) { }

        public virtual void StateOnDisable() { }

        public abstract TStateType GetStateType();
    }
}
