/*
 * Holds a scene GameObject together with an integer Id, with no behaviour of its own.
 */
using UnityEngine;

namespace Assets.Scripts.Managers
{
    public class UIMissionOnMap
    {
        public GameObject MissionObject;
        public int Id;
    }
}
