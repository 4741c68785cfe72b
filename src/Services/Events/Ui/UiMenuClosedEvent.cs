/*
 * Carries no data; its arrival alone announces a closed menu.
 */
namespace Assets.Scripts.Services.Events.Ui
{
    public class UiMenuClosedEvent
    {
    }
}
