/*
 * Kill and battle counters, kept with each stored defender.
 */
using System;

namespace Assets.Scripts.Models {
    [Serializable]
    public class Statistics {
        public int KillCount;
        public int BattleCount;
    }
}
