/*
 * Turns a mission's wave descriptions into runtime enemy waves, keeping the order of waves and
 * squads. Every squad entry becomes a SquadModel holding Count enemies. Each enemy is fetched from
 * the balance service using the wave's race and the entry's type, kind and level.
 */
using System.Collections.Generic;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Services;

namespace Assets.Scripts.AI
{
    public class EnemyWaveGenerator
    {
        private BalanceService _balanceService;

        public EnemyWaveGenerator(BalanceService balanceService)
        {
            _balanceService = balanceService;
        }

        public List<EnemyWave> GenerateFromMission(Mission mission)
        {
            var enemyWaves = new List<EnemyWave>();
            foreach (var wave in mission.Waves)
            {
                var enemyWave = new EnemyWave();
                for (var i = 0; i < wave.Squads.Count; i++)
                {
                    enemyWave.Squads.Add(
                        generateSquad(
                            wave.Squads[i].Count,
                            wave.Race,
                            wave.Squads[i].Type,
                            wave.Squads[i].Kind,
                            wave.Squads[i].Level,
                            wave.Squads[i].Power
                        )
                    );
                }
                enemyWaves.Add(enemyWave);
            }
            return enemyWaves;
        }

        private SquadModel generateSquad(int count, EEnemyRace race, EEnemyType type, string kind, int level, int power)
        {
            var squad = new SquadModel();
            for (var i = 0; i < count; i++)
            {
                var enemyModel = _balanceService.GetEnemyModel(new EnemyDescriptor(race, type, kind, level));
                // The mission entry's Power overrides whatever value the balance model returned; a
                // Count of 0 gives an empty squad.
                enemyModel.Power = power;
                squad.Enemies.Add(enemyModel);
            }

            return squad;
        }
    }
}
