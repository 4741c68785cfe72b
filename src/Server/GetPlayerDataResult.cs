/*
 * Serializable container for one server response with a player's data: readonly data, persistent
 * defender, weapon and spell lists, assignments and healing parameters.
 */
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Server
{
    [System.Serializable]
    internal class GetPlayerDataResult
    {
        public ReadonlyPlayerData ReadonlyData;
        public List<DefenderPersistentModel> DefendersPersistent;
        /// <summary>
        /// Both timestamps default to the local time when the object is created.
        /// </summary>
        public DateTime DefendersPersistentLastUpdated = DateTime.Now;
        public List<WeaponPersistentModel> WeaponsPersistent;
        public List<SpellPersistentModel> SpellsPersistent;
        public DateTime SpellsPersistentLastUpdated = DateTime.Now;
        public PlayerAssignments Assignments;
        public HealingParameters HealingParameters;
    }
}
