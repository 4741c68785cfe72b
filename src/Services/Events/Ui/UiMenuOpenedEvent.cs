namespace Assets.Scripts.Services.Events.Ui
{
    public class UiMenuOpenedEvent
    {
        public UiMenuOpenedEvent(bool withButtonsPanel = true)
        {
            ShowResourcesBar = withButtonsPanel;
        }

        /// <summary>
        /// Set from withButtonsPanel; false keeps the resources bar hidden while the menu is open.
        /// </summary>
        public bool ShowResourcesBar { get; }
    }
}
