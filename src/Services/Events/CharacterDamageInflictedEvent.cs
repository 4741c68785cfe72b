/*
 * Reports damage dealt to a character together with its source model; receivers tell the source
 * kind apart by which property is set.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    /// <summary>
    /// Carries either WeaponModel or ImpactModel; the other one is null.
    /// </summary>
    public class CharacterDamageInflictedEvent
    {
        public CharacterDamageInflictedEvent(CharacterBehaviour character, WeaponModel weaponModel)
        {
            Character = character;
            WeaponModel = weaponModel;
        }

        /// <summary>
        /// Passing a null model to either constructor leaves both source properties null, so
        /// receivers cannot rely on one being set.
        /// </summary>
        public CharacterDamageInflictedEvent(CharacterBehaviour character, ImpactModel impactModel)
        {
            Character = character;
            ImpactModel = impactModel;
        }

        public CharacterBehaviour Character { get; }
        public WeaponModel WeaponModel { get; }
        public ImpactModel ImpactModel { get; }
    }
}
