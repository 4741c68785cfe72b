namespace Assets.Scripts.AI
{
    /// <summary>
    /// Animations of the tower weapons and the town residents, passed as ints to
    /// ICharacterView.PlayAnimation, so each takes its number from AnimationStates. Ovation is the
    /// Special animation.
    /// </summary>
    public enum EAnimationType
    {
        Idle = AnimationStates.IDLE,
        Walk = AnimationStates.WALK,
        Attack = AnimationStates.ATTACK,
        Ovation = AnimationStates.SPECIAL
    }
}
