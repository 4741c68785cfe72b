/*
 * Reports a finished character state by GameObject, StateId and a result Code; what the two ints
 * mean is shared between sender and receiver.
 */
using UnityEngine;

namespace Assets.Scripts.Services.Events
{
    public class CharacterStateFinishedEvent
    {
        public CharacterStateFinishedEvent(GameObject character, int stateId, int code)
        {
            Character = character;
            StateId = stateId;
            Code = code;
        }

        public GameObject Character { get; }
        public int StateId { get; }
        public int Code { get; }
    }
}
