/*
 * Plays the SpecialSkill animation unless it is already running. When the animation completes, the
 * character shows READY and the state exits; CharacterBehaviour then sets the READY state after a
 * special skill.
 */
namespace Assets.Scripts.AI.Character
{
    public class CharacterSpecialSkillState : BaseState<CharacterContext>
    {
        public CharacterSpecialSkillState(StateMachine<CharacterContext> stateMachine)
            : base(stateMachine)
        {

        }

        public override void OnStart(object parameter)
        {
            if (!Context.CharacterView.IsAnimationActive("SpecialSkill"))
            {
                Context.CharacterView.PlayAnimation(AnimationStates.SPECIAL_SKILL);
            }
        }

        public override void OnUpdate()
        {
            if (Context.CharacterView.IsAnimationActive("SpecialSkill") && Context.CharacterView.AnimationTime >= 1.0f)
            {
                Context.CharacterView.PlayAnimation(AnimationStates.READY);
                ExitState(AnimationStates.IDLE);
            }
        }
    }
}
