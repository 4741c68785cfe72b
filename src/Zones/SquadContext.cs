/*
 * Holds one squad's state, target object and status behaviour as public fields.
 */
using Assets.Scripts.AI.Character;
using UnityEngine;

namespace Assets.Scripts.Zones
{
    class SquadContext
    {
        public ESquadState State;
        public GameObject Target;
        public SquadStatusBehaviour StatusBehaviour;

    }
}
