using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models;
using Assets.Scripts.Pathfinding;
using Assets.Scripts.Zones;
using UnityEngine;

namespace Assets.Scripts.AI.Character
{
    /// <summary>
    /// Chooses targets: searchers that hand out the living characters of a battle sector or a tower
    /// floor one by one, and the squads an impact is cast on.
    /// </summary>
    public class TargetSearcherFactory
    {
        public interface ITargetSearcher
        {
            GameObject FindNextTarget();
        }

        /// <summary>
        /// Goes round the target's living characters in list order: each call gives the first
        /// living one after the character it gave last, wrapping to the start, and null once none
        /// is alive. The list is read again on every call, so arrivals and deaths count at once.
        /// </summary>
        private class TargetSearcher : ITargetSearcher
        {
            private readonly GameObject _target;
            private GameObject _lastTarget;

            public TargetSearcher(GameObject target)
            {
                _target = target;
            }

            public GameObject FindNextTarget()
            {
                var characters = getCharacters();
                var start = characters.IndexOf(_lastTarget) + 1;
                for (var i = 0; i < characters.Count; i++)
                {
                    var character = characters[(start + i) % characters.Count];
                    if (character.GetComponent<CharacterBehaviour>().Model.Health.Value > 0)
                    {
                        _lastTarget = character;
                        return character;
                    }
                }
                return null;
            }

            /// <summary>
            /// A sector gives its enemies and a floor its defenders. DefenceZoneBehaviour may pass a
            /// sector that is gone, which has no characters.
            /// </summary>
            private List<GameObject> getCharacters()
            {
                if (_target == null)
                {
                    return new List<GameObject>();
                }
                var sector = _target.GetComponent<BattleZoneSectorBehaviour>();
                if (sector != null)
                {
                    return sector.GetEnemies();
                }
                return _target.GetComponent<DefenceZoneBehaviour>().GetAttachedCharacters();
            }
        }

        public ITargetSearcher Create(GameObject target)
        {
            return new TargetSearcher(target);
        }

        /// <summary>
        /// The squads standing in the battle sectors that the impact reaches. None casts on the
        /// caster alone; Random on CastCount different squads picked at random, the caster among
        /// the candidates; Around on every squad whose sector index is at most Radius lanes from
        /// the caster's, the caster included.
        /// </summary>
        public List<SquadController> Create(SquadController caster, ImpactModel impact)
        {
            switch (impact.CastType)
            {
                case ECastType.Random:
                    var squads = getSquadsInSectors();
                    var chosen = new List<SquadController>();
                    while (chosen.Count < impact.CastCount && squads.Any())
                    {
                        var squad = squads[Random.Range(0, squads.Count)];
                        squads.Remove(squad);
                        chosen.Add(squad);
                    }
                    return chosen;

                case ECastType.Around:
                    var casterIndex = caster.GetSector().Index;
                    return getSquadsInSectors().Where(s => Mathf.Abs(s.GetSector().Index - casterIndex) <= impact.Radius).ToList();

                default:
                    return new List<SquadController> { caster };
            }
        }

        private List<SquadController> getSquadsInSectors()
        {
            var battleZone = GameObject.FindGameObjectWithTag(ObjectTags.BATTLE_ZONE).GetComponent<BattleZoneBehaviour>();
            return battleZone.Sectors
                .Select(s => s.GetComponent<BattleZoneSectorBehaviour>().Squad)
                .Where(s => s != null)
                .ToList();
        }
    }
}
