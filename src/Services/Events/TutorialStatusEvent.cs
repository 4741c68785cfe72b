/*
 * Reports a tutorial status; each constructor fills a different extra field and leaves the others
 * at their defaults.
 */
using Assets.Scripts.Models.Enums;

namespace Assets.Scripts.Services.Events
{
    public class TutorialStatusEvent
    {
        public TutorialStatusEvent(ETutorialStatus status)
        {
            Status = status;
        }

        /// <summary>
        /// Stage form: StageNum and Skip are set, and TownButton stays null.
        /// </summary>
        public TutorialStatusEvent(ETutorialStatus status, int stageNum, bool skip)
        {
            Status = status;
            StageNum = stageNum;
            Skip = skip;
        }

        /// <summary>
        /// Town form: TownButton is set, while StageNum stays 0 and Skip stays false.
        /// </summary>
        public TutorialStatusEvent(ETutorialStatus status, string townButton)
        {
            Status = status;
            TownButton = townButton;
        }

        public ETutorialStatus Status { get; }
        public int StageNum { get; }
        public bool Skip { get; }
        public string TownButton { get; }
    }
}
