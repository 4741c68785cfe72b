using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Pathfinding
{
    /// <summary>
    /// Links here are one-sided; a two-way connection needs each portal listing the other.
    /// </summary>
    class PortalBehaviour : MonoBehaviour
    {

        //Gets the linked portals (one-sided) OK for cave system, portals connected bot ways, and multiple endpoints
        public List<PortalBehaviour> Endpoints = new List<PortalBehaviour>();
    }
}
