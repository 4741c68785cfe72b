/*
 * Serializable mission data as a tree: a root holding missions and restriction entries, each
 * mission holding waves and rewards, each wave holding squads. Mission button positions are kept
 * separately in MissionPrefs.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;

namespace Assets.Scripts.Models
{
    [Serializable]
    public class MissionsData
    {
        public List<Mission> Missions;
        public List<Restrict> MissionRestricts;
    }

    [Serializable]
    public class Mission
    {
        public int Id;
        public List<Wave> Waves;
        public int Level;
        public string Type;
        public int Power;
        /// <summary>
        /// Each reward is a type string with a count.
        /// </summary>
        public List<Reward> Rewards;
    }

    [Serializable]
    public class Wave
    {
        /// <summary>
        /// Squads carry no race of their own; every squad in a wave takes the wave's Race.
        /// </summary>
        public List<Squad> Squads;
        public EEnemyRace Race;
    }

    [Serializable]
    public class Squad
    {
        public EEnemyType Type;
        public string Kind;
        public int Count;
        public int Power;
        public int Level;
    }

    /// <summary>
    /// Местоположение кнопки миссии
    /// </summary>
    [Serializable]
    public class MissionPrefs
    {
        /// <summary>
        /// x - координата
        /// </summary>
        public float X;

        /// <summary>
        /// y - координата
        /// </summary>
        public float Y;

        public string Icon;
        public int Id;
    }

    [Serializable]
    public class Restrict
    {
        public string Type;
        public int MaxCount;
        public int Count;
        public int TimeLeft;
    }
}
