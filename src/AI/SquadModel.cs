using System.Collections.Generic;
using Assets.Scripts.Models;

namespace Assets.Scripts.AI
{
    /// <summary>
    /// One squad of a wave: the enemy models it spawns, one per character.
    /// </summary>
    public class SquadModel
    {
        public SquadModel()
        {
            Enemies = new List<EnemyModel>();
        }

        public List<EnemyModel> Enemies { get; private set; }
    }
}
