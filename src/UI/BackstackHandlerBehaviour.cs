namespace Assets.Scripts.UI
{
    /// <summary>
    /// A window that UiService pushes on its backstack. The push hands it its zero-based depth and
    /// its parameter, then initializes it; a covered window is hidden and shown again when uncovered.
    /// </summary>
    public class BackstackHandlerBehaviour : UiBaseBehaviour
    {
        #region Data

        public object Parameter { get; protected set; }

        public int BackstackLevel { get; private set; }

        #endregion

        #region Methods

        public void HandlePushBackstack(int level, object parameter)
        {
            BackstackLevel = level;
            Parameter = parameter;
            handleInitialize();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        protected virtual void handleInitialize()
        {
        }

        #endregion
    }
}
