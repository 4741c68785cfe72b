/*
 * Integer state ids for characters and towers, plus the animation names as strings. AIState and
 * AITowerState take their first ids from ECharacterAnimationName, whose declaration order gives
 * Idle 0, Walk 1, Attack 2, Dead 3, Damage 4, Hide 5 and Show 6. AnimationStates writes the same
 * numbers as literals, so reordering that enum would put the two tables out of step.
 */
using Assets.Scripts.AI.Character;

namespace Assets.Scripts.AI
{
    public static class AIState
    {
        public const int Idle = (int)ECharacterAnimationName.Idle;

        public const int Walk = (int)ECharacterAnimationName.Walk;

        public const int Attack = (int)ECharacterAnimationName.Attack;

        public const int Dead = (int)ECharacterAnimationName.Dead;

        public const int Damage = (int)ECharacterAnimationName.Damage;

        /// <summary>
        /// Cast, Ready, Special and SpecialSkill are plain literals above Show's 6; Ready, Special
        /// and SpecialSkill match the AnimationStates values 8 to 10.
        /// </summary>
        public const int Cast = 7;

        public const int Ready = 8;

        public const int Special = 9;

        public const int SpecialSkill = 10;
    }

    public static class AnimationName
    {
        public const string IDLE = "Idle";
        public const string WALK = "Walk";
        public const string ATTACK = "Attack";
        public const string DEAD = "Dead";
        public const string DAMAGE = "Damage";
        public const string HIDE = "Hide";
        public const string SHOW = "Show";
        public const string READY = "Ready";
        public const string SPECIAL = "Special";
        public const string SPECIAL_SKILL = "SpecialSkill";
    }

    public static class AITowerState
    {
        public const int Hide = (int)ECharacterAnimationName.Hide;
        public const int Show = (int)ECharacterAnimationName.Show;
    }

    public static class AnimationStates
    {
        public const int IDLE = 0;
        public const int WALK = 1;
        public const int ATTACK = 2;
        public const int DEAD = 3;
        public const int DAMAGE = 4;

        //towers
        public const int HIDE = 5;
        public const int SHOW = 6;

        public const int READY = 8;
        public const int SPECIAL = 9;
        public const int SPECIAL_SKILL = 10;

        // box: a warning played with the box
        public const int WARNING_WITH_BOX = 11;
    }
}
