using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Services.Events
{
    public class TutorialButtonEvent
    {
        public TutorialButtonEvent(ETutorialClickType clickType, string subject)
        {
            ClickType = clickType;
            Subject = subject;
        }

        /// <summary>
        /// Settable: TutorialBehaviour rewrites a Button click as Background for old-style stages.
        /// </summary>
        public ETutorialClickType ClickType { get; set; }
        public string Subject { get; }
    }
}
