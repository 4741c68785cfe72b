/*
 * Message carrying only the character a damage animation belongs to; receivers learn nothing else
 * from it.
 */
using Assets.Scripts.AI.Character;

namespace Assets.Scripts.Services.Events
{
    public class CharacterDamageAnimationEvent
    {
        public CharacterDamageAnimationEvent(CharacterBehaviour character)
        {
            Character = character;
        }

        public CharacterBehaviour Character { get; }
    }
}
