/*
 * Reports a squad moving into another sector; the squad travels as its SquadController and the
 * sector as a plain GameObject.
 */
using Assets.Scripts.AI.Character;
using UnityEngine;

namespace Assets.Scripts.Services.Events
{
    public class SquadChangedSectorEvent
    {
        public SquadChangedSectorEvent(SquadController squad, GameObject sector)
        {
            Squad = squad;
            Sector = sector;
        }

        public SquadController Squad { get; }
        public GameObject Sector { get; }
    }
}
