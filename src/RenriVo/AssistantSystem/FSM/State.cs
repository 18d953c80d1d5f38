using System.Collections.Generic;

namespace RenriVo.AssistantSystem.FSM
{
    /// <summary>
    /// One state of a Fsm. It holds the transitions that lead out of it: each transition names
    /// the state the machine goes to when that transition is performed in this state.
    /// </summary>
    public abstract class State<TTransition, TStateId>
    {
        private Dictionary<TTransition, TStateId> _transitions = new Dictionary<TTransition, TStateId>();

        public TStateId stateId { get; protected set; }

        public void AddTransition(TTransition transition, TStateId nextStateId)
        {
            _transitions[transition] = nextStateId;
        }

        internal bool TryGetNextStateId(TTransition transition, out TStateId nextStateId)
        {
            return _transitions.TryGetValue(transition, out nextStateId);
        }

        /// <summary>
        /// Resets the state's own values; Fsm.InitAllStates calls it on every state.
        /// </summary>
        public virtual void Init()
        {
        }

        public abstract void Enter();

        public abstract void Act(params object[] args);

        public abstract void Exit();
    }
}
