/*
 * Reports a destroyed squad with its sector; unlike SquadChangedSectorEvent, the sector travels as
 * the BattleZoneSectorBehaviour component.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Zones;

namespace Assets.Scripts.Services.Events
{
    public class SquadDestroyedEvent
    {
        public SquadDestroyedEvent(SquadController squad, BattleZoneSectorBehaviour sector)
        {
            Squad = squad;
            Sector = sector;
        }

        public SquadController Squad { get; }
        public BattleZoneSectorBehaviour Sector { get; }
    }
}
