using System.Collections.Generic;

namespace Assets.Scripts.AI
{
    /// <summary>
    /// One wave of a battle: its squads in the order the mission lists them.
    /// </summary>
    public class EnemyWave
    {
        public EnemyWave()
        {
            Squads = new List<SquadModel>();
        }

        public List<SquadModel> Squads { get; private set; }
    }
}
