/*
 * Registers the tower weapon's idle state under id 0 and its attack state under id 2, alongside
 * the neutral state.
 */
namespace Assets.Scripts.AI.Tower
{
    class TowerStateMachine : StateMachine<TowerWeaponContext>
    {
        public TowerStateMachine(TowerWeaponContext context) : base(context)
        {
            Register<TowerWeaponIdleState>(0);
            Register<TowerWeaponAttackState>(2);
        }
    }
}
