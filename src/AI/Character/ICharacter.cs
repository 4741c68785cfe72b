/*
 * Lists the character animation names and the states a squad can be in.
 */
namespace Assets.Scripts.AI.Character
{
    public enum ECharacterAnimationName
    {
        Idle,
        Walk,
        Attack,
        Dead,
        Damage,
        Hide,
        Show
    }

    public enum ESquadState
    {
        Idle,
        Attack,
        Move,
        SpecialSkill,
        WalkAwayAndDie
    }
}
