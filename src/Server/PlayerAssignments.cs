/*
 * Snapshot of the weapon, defenders and spells a player has assigned, keyed by tower zone or slot
 * index. Update rebuilds all three dictionaries from a PlayerModel, clearing each one first so
 * that entries from an earlier call do not remain.
 */
using System.Collections.Generic;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Enums;
using UnityEngine;

namespace Assets.Scripts.Server
{
    [System.Serializable]
    internal class PlayerAssignments
    {
        public Dictionary<EZoneType, string> Weapons = new Dictionary<EZoneType, string>();
        public Dictionary<EZoneType, Dictionary<int, string>> Defenders = new Dictionary<EZoneType, Dictionary<int, string>>();
        public Dictionary<int, string> Spells = new Dictionary<int, string>();

        public void Update(PlayerModel playerModel)
        {
            Weapons.Clear();
            {
                foreach (var zone in playerModel.TowerZones)
                {
                    // A zone without a weapon is logged and left out of Weapons, so later lookups
                    // by that zone find no key.
                    if (zone.AssignedWeapon != null) Weapons[zone.ZoneType] = zone.AssignedWeapon;
                    else Debug.LogError($"Weapon not assigned to floor {zone.ZoneType}");
                }
            }
            
            Defenders.Clear();
            {
                foreach (var zone in playerModel.TowerZones)
                {
                    // Every zone gets an entry, even when none of its defender slots are filled.
                    Defenders[zone.ZoneType] = new Dictionary<int, string>();
                    int i = 0;
                    foreach (var defender in zone.AssignedDefenders)
                    {
                        // i advances for every slot, including skipped ones equal to the
                        // System.Guid.Empty string, so indices keep their positions: slots [a,
                        // empty, b] give {0: a, 2: b}.
                        if (defender != System.Guid.Empty.ToString()) Defenders[zone.ZoneType][i] = defender;
                        i++;
                    }
                }
            }
            
            Spells.Clear();
            {
                foreach (var spellKey in playerModel.AssignedSpells.Keys)
                {
                    // Copies key by key into this class's own dictionary rather than sharing the
                    // model's.
                    Spells[spellKey] = playerModel.AssignedSpells[spellKey];
                }
            }
        }
    }
}
