/*
 * Reports a defence zone's new state together with the target it holds at that moment; the zone
 * and target travel as GameObjects rather than components.
 */
using Assets.Scripts.Zones;
using UnityEngine;

namespace Assets.Scripts.Services.Events
{
    public class DefenceZoneStateChangedEvent
    {
        public DefenceZoneStateChangedEvent(GameObject defenceZone, EDefenceZoneState state, GameObject currentTarget)
        {
            DefenceZone = defenceZone;
            State = state;
            CurrentTarget = currentTarget;
        }

        public GameObject DefenceZone { get; }
        public EDefenceZoneState State { get; }
        public GameObject CurrentTarget { get; }
    }
}
