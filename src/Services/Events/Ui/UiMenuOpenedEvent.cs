namespace Assets.Scripts.Services.Events.Ui
{
    public class UiMenuOpenedEvent
    {
        public UiMenuOpenedEvent(bool showResourcesBar = true)
        {
            ShowResourcesBar = showResourcesBar;
        }

        /// <summary>
        /// Set from showResourcesBar; false keeps the resources bar hidden while the menu is open.
        /// </summary>
        public bool ShowResourcesBar { get; }
    }
}
