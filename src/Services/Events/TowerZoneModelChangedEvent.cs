/*
 * Reports a changed tower zone model together with the change type, so receivers can react to each
 * kind of change differently.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class TowerZoneModelChangedEvent
    {
        public TowerZoneModelChangedEvent(TowerZoneModel towerZoneModel, ETowerZoneModelChangeType changeType)
        {
            TowerZoneModel = towerZoneModel;
            ChangeType = changeType;
        }

        public TowerZoneModel TowerZoneModel { get; }
        public ETowerZoneModelChangeType ChangeType { get; }
    }
}
