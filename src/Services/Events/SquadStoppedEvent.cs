/*
 * Reports that a squad stopped, naming the squad's controller and nothing else.
 */
using Assets.Scripts.AI.Character;

namespace Assets.Scripts.Services.Events
{
    public class SquadStoppedEvent
    {
        public SquadStoppedEvent(SquadController squad)
        {
            Squad = squad;
        }

        public SquadController Squad { get; }
    }
}
