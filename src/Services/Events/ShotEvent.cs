/*
 * Reports a shot with its weapon model, the shooting character's view and the target GameObject;
 * the character travels as ICharacterView, not a component.
 */
using Assets.Scripts.AI;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.Services.Events
{
    public class ShotEvent
    {
        public ShotEvent(WeaponModel weapon, ICharacterView character, GameObject target)
        {
            Weapon = weapon;
            Character = character;
            Target = target;
        }

        public WeaponModel Weapon { get; }
        public ICharacterView Character { get; }
        public GameObject Target { get; }
    }
}
