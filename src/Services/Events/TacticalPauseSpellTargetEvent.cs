/*
 * Reports a spell target during tactical pause by its Kind string and sector GameObject, with
 * Active flagging whether it is set.
 */
using UnityEngine;

namespace Assets.Scripts.Services.Events
{
    public class TacticalPauseSpellTargetEvent
    {
        public TacticalPauseSpellTargetEvent(string kind, GameObject sector, bool active)
        {
            Kind = kind;
            Sector = sector;
            Active = active;
        }

        public string Kind { get; }
        public GameObject Sector { get; }
        public bool Active { get; }
    }
}
