namespace Assets.Scripts.AI.Character
{
    /// <summary>
    /// What every character state reads: the character's view and its shared data. The data is
    /// made here, so callers only fill in its members.
    /// </summary>
    public class CharacterContextBase<TData> where TData : new()
    {
        public CharacterContextBase(ICharacterView characterView)
        {
            CharacterView = characterView;
            Data = new TData();
        }

        public ICharacterView CharacterView { get; private set; }

        public TData Data { get; private set; }
    }
}
