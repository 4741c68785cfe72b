/*
 * Maps each ECharacterState id to the state class that runs it: ten ids are served by nine
 * classes, because both box ids share CharacterBoxState and are told apart by its parameter.
 */
namespace Assets.Scripts.AI.Character
{
    public class CharacterStateMachine : StateMachine<CharacterContext>
    {
        public CharacterStateMachine(CharacterContext context) : base(context)
        {
            Register<CharacterIdleState>((int) ECharacterState.IDLE);
            Register<CharacterWalkState>((int) ECharacterState.WALK);
            Register<CharacterAttackState>((int) ECharacterState.ATTACK);
            Register<CharacterDeadState>((int) ECharacterState.DEAD);
            Register<CharacterDamageState>((int) ECharacterState.DAMAGE);
            Register<CharacterBoxState>((int) ECharacterState.BOX_PRESENCE);
            Register<CharacterBoxState>((int) ECharacterState.BOX_ABSENCE);
            Register<CharacterCastState>((int) ECharacterState.CAST);
            Register<CharacterReadyState>((int) ECharacterState.READY);
            Register<CharacterSpecialSkillState>((int) ECharacterState.SPECIAL_SKILL);
        }
    }
}
