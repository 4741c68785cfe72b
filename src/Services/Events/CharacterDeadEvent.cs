/*
 * Announces a character's death by its GameObject, not its CharacterBehaviour component.
 */
using UnityEngine;

namespace Assets.Scripts.Services.Events
{
    public class CharacterDeadEvent
    {
        public CharacterDeadEvent(GameObject character)
        {
            Character = character;
        }

        public GameObject Character { get; }
    }
}
