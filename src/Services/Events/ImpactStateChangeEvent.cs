/*
 * Reports an impact's state change for one squad, with the ImpactModel describing it; the squad
 * travels as its SquadController, not a GameObject.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class ImpactStateChangeEvent
    {
        public ImpactStateChangeEvent(EImpactState state, SquadController squad, ImpactModel model)
        {
            State = state;
            Squad = squad;
            Model = model;
        }

        public EImpactState State { get; }
        public SquadController Squad { get; }
        public ImpactModel Model { get; }
    }
}
