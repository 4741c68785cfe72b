/*
 * Maps the Idle, Walk and Ovation values of EModelAnimations to the town character states, so the
 * behaviour's SetState calls use those enum values as ids.
 */
namespace Assets.Scripts.AI.Town
{
    public class TownCharacterStateMachine : StateMachine<TownCharacterContext>
    {
        public TownCharacterStateMachine(TownCharacterContext context) : base(context)
        {
            Register<TownCharacterIdleState>((int)EModelAnimations.Idle);
            Register<TownCharacterMoveState>((int)EModelAnimations.Walk);
            Register<TownCharacterSpecialState>((int)EModelAnimations.Ovation);
        }
    }
}
