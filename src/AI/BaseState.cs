/*
 * Base for states run by StateMachine: it reads the shared context from the machine and lets a
 * state report its own completion through ExitState.
 */
namespace Assets.Scripts.AI
{
    public class BaseState<TContext> : IState
    {
        private readonly StateMachine<TContext> _stateMachine;

        /// <summary>
        /// The single StateMachine parameter is the signature that the machine's Register uses to
        /// create states reflectively.
        /// </summary>
        public BaseState(StateMachine<TContext> stateMachine)
        {
            _stateMachine = stateMachine;
        }

        protected TContext Context { get { return _stateMachine.Context; } }

        protected void ExitState(int code = 0)
        {
            _stateMachine.ExitState(code);
        }

        public virtual void OnStart(object parameter) { }

        public virtual void OnUpdate() { }

        public virtual void OnStop() { }
    }
}
