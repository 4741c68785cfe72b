namespace Assets.Scripts.Services.Events
{
    public class LoadedPlayerModelEvent
    {
        public LoadedPlayerModelEvent(string error)
        {
            Error = error;
        }

        /// <summary>
        /// Null when the player model was loaded; otherwise the error text.
        /// </summary>
        public string Error { get; }
    }
}
