/*
 * Names a battle zone sector that has become empty, as the sector's behaviour component.
 */
using Assets.Scripts.Zones;

namespace Assets.Scripts.Services.Events
{
    public class SectorBecomeEmptyEvent
    {
        public SectorBecomeEmptyEvent(BattleZoneSectorBehaviour sector)
        {
            Sector = sector;
        }

        public BattleZoneSectorBehaviour Sector { get; }
    }
}
