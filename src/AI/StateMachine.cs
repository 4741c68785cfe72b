/*
 * An id-keyed state machine with deferred transitions. SetState only records a pending state and
 * parameter; Update performs the switch, calling OnStart on the new state and then OnUpdate on the
 * current one. If OnUpdate requests another state, OnStop runs on the current state right away,
 * and the switch happens on the next Update.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.AI
{
    public class StateMachine<TContext>
    {
        public const int NEUTRAL_STATE_ID = int.MaxValue;

        private readonly Dictionary<int, IState> _stateDictionary = new Dictionary<int, IState>();
        private int _currentStateValue;
        private int? _newState;
        private IState _currentState;
        private object _stateParameter;

        public StateMachine(TContext context)
        {
            Context = context;
            // A neutral do-nothing state is registered and queued so the machine has a valid state
            // from its first Update.
            Register<BaseState<TContext>>(NEUTRAL_STATE_ID);
            SetState(NEUTRAL_STATE_ID);
        }

        public event EventHandler<StateFinishedEventArgs> StateFinished;

        public void Register<TState>(int id) where TState : IState
        {
            // Each state type needs a public constructor that takes this machine; registering an
            // id again replaces the earlier instance.
            _stateDictionary[id] = Activator.CreateInstance(typeof (TState), this) as IState;
        }

        public TContext Context { get; private set; }

        public void SetState(int state, object parameter = null)
        {
            // A repeat request for the id that is already pending keeps the first parameter. With
            // nothing pending, requesting the state that is already active re-enters it, and
            // OnStart runs again.
            if (!_newState.Equals(state))
            {
                _newState = state;
                _stateParameter = parameter;
            }
        }

        public int GetState()
        {
            return _currentStateValue;
        }

        public int? GetExpectedState()
        {
            return _newState;
        }

        public void ExitState(int code = 0)
        {
            if (StateFinished != null)
            {
                StateFinished(this, new StateFinishedEventArgs(_currentStateValue, code));
            }
        }

        public void Update()
        {
            if (_newState != null)
            {
                // The id must have been registered, or the dictionary lookup throws.
                _currentState = _stateDictionary[_newState.Value];
                if (_currentState != null)
                {
                    _currentState.OnStart(_stateParameter);
                }

                _currentStateValue = _newState.Value;
                _newState = null;
            }

            if (_currentState != null)
            {
                _currentState.OnUpdate();

                // OnStop runs only when a transition was requested during OnUpdate, including
                // through a StateFinished handler; a request made outside Update reaches the next
                // switch without it.
                if (_newState != null)
                {
                    _currentState.OnStop();
                }
            }
        }
    }
}
