/*
 * Carries no data; its arrival alone is the signal to subscribers.
 */
namespace Assets.Scripts.Services.Events
{
    public class DefendersPersistentsChangedEvent
    {
    }
}
