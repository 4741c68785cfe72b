/*
 * Reports damage to the tower by the weapon model that caused it.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class TowerTakesDamageEvent
    {
        public TowerTakesDamageEvent(WeaponModel model)
        {
            Model = model;
        }

        public WeaponModel Model { get; }
    }
}
