/*
 * Idle state for a tower weapon: it plays the idle animation on entry and never exits by itself.
 */
namespace Assets.Scripts.AI.Tower
{
	public class TowerWeaponIdleState : BaseState<TowerWeaponContext>
	{
		public TowerWeaponIdleState(StateMachine<TowerWeaponContext> stateMachine) : base(stateMachine)
		{

		}

		public override void OnStart(object parameter)
		{
			Context.TowerCharacterView.PlayAnimation((int)EAnimationType.Idle);
		}
	}
}
