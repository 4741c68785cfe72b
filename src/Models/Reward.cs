/*
 * Request data for ending a mission, and a reward entry made of a type string and a count.
 */
using System;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;

namespace Assets.Scripts.Models
{
    public class EndMissionRequest
    {
        public int MissionId;
        public bool Won;
        public int DeadUnitsPower;
    }

    public class Reward
    {
        public string Type;
        public int Count;
    }
}
