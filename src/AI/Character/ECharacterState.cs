namespace Assets.Scripts.AI.Character
{
    /// <summary>
    /// Character state ids. They share AIState's numbering, which other code compares against
    /// (DefenceZoneBehaviour tests ATTACK for a finished attack, WeaponZoneBehaviour matches Walk and
    /// the box states 5 and 6), so each member takes its value from there.
    /// </summary>
    public enum ECharacterState
    {
        IDLE = AIState.Idle,
        WALK = AIState.Walk,
        ATTACK = AIState.Attack,
        DEAD = AIState.Dead,
        DAMAGE = AIState.Damage,
        BOX_PRESENCE = AITowerState.Hide,
        BOX_ABSENCE = AITowerState.Show,
        CAST = AIState.Cast,
        READY = AIState.Ready,
        SPECIAL_SKILL = AIState.SpecialSkill
    }
}
