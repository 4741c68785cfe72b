/*
 * Converts the zone's 2D box collider into grid bounds once, on Awake. Top-left comes from the
 * collider's min x and max y, and bottom-right from its max x and min y. Changes to the collider
 * after Awake do not update GridBounds.
 */
using Assets.Scripts.Pathfinding;
using UnityEngine;
using Zenject;

namespace Assets.Scripts.Zones
{
    [RequireComponent(typeof(BoxCollider2D))]
    public class ZoneBaseBehaviour : MonoBehaviour
    {
        public GridBounds GridBounds { get; private set; }

        public virtual void Awake()
        {
            var boxCollider2D = GetComponent<BoxCollider2D>();
            var topLeft = GridHelper.ToGrid(new Vector3(boxCollider2D.bounds.min.x, boxCollider2D.bounds.max.y));
            var bottomRight = GridHelper.ToGrid(new Vector3(boxCollider2D.bounds.max.x, boxCollider2D.bounds.min.y));
            GridBounds = new GridBounds(topLeft, bottomRight);
        }
    }
}
