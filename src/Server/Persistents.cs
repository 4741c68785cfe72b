/*
 * Groups the persistent defender, weapon and spell model lists in one object.
 */
using System.Collections.Generic;
using Assets.Scripts.Models;

namespace Assets.Scripts.Server
{
    internal class Persistents
    {
        public List<DefenderPersistentModel> Defenders;
        public List<WeaponPersistentModel> Weapons;
        public List<SpellPersistentModel> Spells;
    }
}
