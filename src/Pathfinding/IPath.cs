/*
 * Contract for building a WalkingPath between two Vector3 points.
 */
using UnityEngine;

namespace Assets.Scripts.Pathfinding
{
    public interface IPath
    {
        WalkingPath BuildPath(Vector3 from, Vector3 to);
    }
}
