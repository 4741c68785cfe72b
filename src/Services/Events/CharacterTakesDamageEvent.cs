/*
 * Reports damage a character takes as an integer Value with its special damage Type; unlike
 * CharacterDamageInflictedEvent it names no weapon or impact source.
 */
using Assets.Scripts.AI.Character;
using Assets.Scripts.Models;

namespace Assets.Scripts.Services.Events
{
    public class CharacterTakesDamageEvent
    {
        public CharacterTakesDamageEvent(CharacterBehaviour character, int value, ESpecialDamageType type)
        {
            Character = character;
            Value = value;
            Type = type;
        }

        public CharacterBehaviour Character { get; }
        public int Value { get; }
        public ESpecialDamageType Type { get; }
    }
}
