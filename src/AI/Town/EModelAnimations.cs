namespace Assets.Scripts.AI.Town
{
    /// <summary>
    /// State ids of a town resident's state machine.
    /// </summary>
    public enum EModelAnimations
    {
        Idle,
        Walk,
        Ovation
    }
}
