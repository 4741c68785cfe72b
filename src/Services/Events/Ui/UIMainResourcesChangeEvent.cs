namespace Assets.Scripts.Services.Events.Ui
{
    /// <summary>
    /// The counts are new totals; a null count leaves that resource unchanged.
    /// </summary>
    public class UIMainResourcesChangeEvent
    {
        public UIMainResourcesChangeEvent(int? gold = null, int? food = null, int? scrolls = null)
        {
            Gold = gold;
            Food = food;
            Scrolls = scrolls;
        }

        public int? Gold { get; }
        public int? Food { get; }
        public int? Scrolls { get; }
    }
}
