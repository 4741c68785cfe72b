/*
 * Data classes returned by game client calls. The purchase results carry the updated persistent
 * models and the player's new scroll count, and the load result adds update times and healing
 * parameters.
 */
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Interfaces
{
    [Serializable]
    public class BuySpellChargeResult
    {
        public List<SpellPersistentModel> SpellsPersistents;
        /// <summary>
        /// Starts at 0, so it is null only when set or deserialized as null.
        /// </summary>
        public int? NewPlayerScrolls = 0;
    }

    [Serializable]
    public class BuyDefenderHealResult
    {
        public List<DefenderPersistentModel> DefendersPersistents;
        public int? NewPlayerScrolls = 0;
    }

    [Serializable]
    public class UpgradeResult
    {
        public int AU;
        public int FD;
        public int SC;
    }

    /// <summary>
    /// Unlike the other result classes, this one isn't marked Serializable.
    /// </summary>
    public class LoadPlayerModelResult
    {
        public PlayerModel PlayerModel;
        public DateTime SpellsPersistentLastUpdated;
        public DateTime DefendersPersistentLastUpdated;
        public HealingParameters HealingParameters;
    }
}
