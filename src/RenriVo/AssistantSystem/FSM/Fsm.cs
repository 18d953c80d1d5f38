using System.Collections.Generic;

namespace RenriVo.AssistantSystem.FSM
{
    /// <summary>
    /// A finite state machine. The first state added is the current one; PerformTransition
    /// moves to the state that the current state names for the transition, calling Exit on the
    /// old state and Enter on the new one. A transition the current state doesn't know is ignored.
    /// </summary>
    public class Fsm<TTransition, TStateId>
    {
        private Dictionary<TStateId, State<TTransition, TStateId>> _states = new Dictionary<TStateId, State<TTransition, TStateId>>();

        public State<TTransition, TStateId> currentState { get; private set; }

        public void AddState(State<TTransition, TStateId> state)
        {
            _states[state.stateId] = state;

            if (currentState == null)
            {
                currentState = state;
            }
        }

        public State<TTransition, TStateId> GetState(TStateId stateId)
        {
            State<TTransition, TStateId> state;
            _states.TryGetValue(stateId, out state);
            return state;
        }

        /// <summary>
        /// reenter: when the transition leads back to the current state, whether that state is
        /// left and entered again (true) or kept running as it is (false).
        /// </summary>
        public bool PerformTransition(TTransition transition, bool reenter = true)
        {
            if (currentState == null)
            {
                return false;
            }

            TStateId nextStateId;
            if (!currentState.TryGetNextStateId(transition, out nextStateId))
            {
                return false;
            }

            State<TTransition, TStateId> nextState = GetState(nextStateId);
            if (nextState == null)
            {
                return false;
            }

            if (nextState == currentState && !reenter)
            {
                return true;
            }

            currentState.Exit();
            currentState = nextState;
            currentState.Enter();
            return true;
        }

        public void InitAllStates()
        {
            foreach (State<TTransition, TStateId> state in _states.Values)
            {
                state.Init();
            }
        }
    }
}
