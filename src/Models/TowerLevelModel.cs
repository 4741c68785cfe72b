/*
 * Serializable tower level data: zone names, health, slot counts and a list of cost entries of
 * type and count.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Models
{
	[Serializable]
	public class TowerLevelModel
	{
		public List<string>	Zones;
        public int				Health;
        public int 			Slots;
        public int				MagicSlots;
        public List<Cost>		Cost;
	}

    [Serializable]
    public class Cost
    {
        public string Type;
        public int Count;
    }
}
