/*
 * Builds visual effects through a pooled factory, one method per kind of placement. Each method
 * fills a factory description with the FX type, a kind, a position style and position, and a
 * prefab path. The path prefix depends on the effect family.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Factories;
using Assets.Scripts.Models;
using Assets.Scripts.Services;
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class EffectsManager
    {
        private PoolFactory _factory;


        /// <summary>
        /// A single pool factory is created here from the object factory and event service and
        /// shared by all effect methods.
        /// </summary>
        public EffectsManager(ObjectFactory factory, EventService eventService)
        {
            _factory = new PoolFactory(factory, eventService);
        }

        /// <summary>
        /// The prefab is loaded from the "Shoots/" folder, and the weapon kind, empty by default,
        /// is passed on to the builder as the effect position.
        /// </summary>
        public void CreateEffectAtPosition(Vector3 position, string effectKind, string weaponKind = "")
        {
            var description = FactoryDescriptionBuilder.Object(EFactoryType.FX)
                .Kind(effectKind)
                .PositionStyle(EPositionSettings.OverrideWorldPosition)
                .AtPosition(position)
                .Prefab("Shoots/" + effectKind)
                .WeaponEffectPosition(weaponKind);
            _factory.Create(description.Build());
        }

        /// <summary>
        /// The effect is spawned at the target's position and then re-parented under the target, so
        /// it moves with the target. The returned component is whatever EffectRepeatScript the
        /// spawned object carries.
        /// </summary>
        public EffectRepeatScript CreateElementalEffect(CharacterBehaviour target, ESpecialDamageType effectKind)
        {
            var effect = effectKind.ToString();
            var description = FactoryDescriptionBuilder.Object(EFactoryType.FX)
                .Kind(effect)
                .PositionStyle(EPositionSettings.OverrideWorldPosition)
                .AtPosition(target.transform.position)
                .Prefab("ElementalDamage/" + effect);
            GameObject obj = _factory.Create(description.Build());
            obj.transform.parent = target.transform;
            return obj.GetComponent<EffectRepeatScript>();
        }

        public GameObject CreatePersonalEffect(CharacterBehaviour target, string effectKind)
        {
            // The effect kind is used as the full prefab path with no folder prefix, placed 45
            // units above the target.
            var description = FactoryDescriptionBuilder.Object(EFactoryType.FX).Kind(effectKind).PositionStyle(EPositionSettings.OverrideWorldPosition).AtPosition(target.transform.position + Vector3.up * 45).Prefab(effectKind);
            return _factory.Create(description.Build());
        }

        /// <summary>
        /// The target is set as the builder's parent with a zero position under OverridePosition,
        /// while the Vector3 overload uses OverrideWorldPosition and no parent.
        /// </summary>
        public GameObject CreateSpellEffect(GameObject target, string effectKind)
        {
            var description = FactoryDescriptionBuilder.Object(EFactoryType.FX)
                .Kind(effectKind)
                .PositionStyle(EPositionSettings.OverridePosition)
                .AtPosition(Vector3.zero)
                .Parent(target)
                .Prefab("Spells/" + effectKind);
            return _factory.Create(description.Build());
        }

        public GameObject CreateSpellEffect(Vector3 position, string effectKind)
        {
            var description = FactoryDescriptionBuilder.Object(EFactoryType.FX).Kind(effectKind).PositionStyle(EPositionSettings.OverrideWorldPosition).AtPosition(position).Prefab("Spells/" + effectKind);
            return _factory.Create(description.Build());
        }
    }
}
