/*
 * Reports a tutorial trigger, carrying only which trigger it was.
 */
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Services.Events
{
    public class TutorialTriggerEvent
    {
        public TutorialTriggerEvent(ETutorialTrigger trigger)
        {
            Trigger = trigger;
        }

        public ETutorialTrigger Trigger { get; }
    }
}
