/*
 * Reports that a squad finished with its target, naming only the squad.
 */
using Assets.Scripts.AI.Character;

namespace Assets.Scripts.Services.Events
{
    public class SquadFinishedTargetEvent
    {
        public SquadFinishedTargetEvent(SquadController squad)
        {
            Squad = squad;
        }

        public SquadController Squad { get; }
    }
}
