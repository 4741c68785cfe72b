/*
 * Serializable wave definition: a list of squads, each an enemy type, a kind string and a count;
 * the list starts empty.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Factories;

namespace Assets.Scripts.Models
{
	[Serializable]
	public class WaveModel
	{
		public List<WaveSquadModel>	Squades = new List<WaveSquadModel>();
	}

	[Serializable]
	public class WaveSquadModel
	{
		public EEnemyType	Type;	
		public string	Kind;
		public int	Count;
	}
}
