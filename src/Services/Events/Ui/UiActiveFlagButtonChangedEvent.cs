/*
 * Carries the index of the flag button that is now active.
 */
namespace Assets.Scripts.Services.Events.Ui
{
    public class UiActiveFlagButtonChangedEvent
    {
        public UiActiveFlagButtonChangedEvent(int index)
        {
            Index = index;
        }

        public int Index { get; }
    }
}
