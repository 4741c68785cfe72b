// Stand-in for the Unity engine: 2D physics, plainly, written from the game's calls. Box colliders
// take their bounds from position, size and offset; each physics step moves rigidbodies by their
// velocity (and gravity unless kinematic) and sends trigger enter/exit messages when boxes start or
// stop overlapping (one of the two needs a Rigidbody2D, one must be a trigger).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D
    {
        Dynamic,
        Kinematic,
        Static
    }

    public enum ForceMode2D
    {
        Force,
        Impulse
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position + (Vector3)offset, Vector3.zero); }
        }

        internal bool Overlaps(Collider2D other)
        {
            Bounds a = bounds, b = other.bounds;
            return Math.Abs(a.center.x - b.center.x) < (a.size.x + b.size.x) / 2
                   && Math.Abs(a.center.y - b.center.y) < (a.size.y + b.size.y) / 2;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        public override Bounds bounds
        {
            get { return new Bounds(transform.position + (Vector3)offset, new Vector3(size.x, size.y, 0f)); }
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float gravityScale { get; set; } = 1f;
        public RigidbodyType2D bodyType { get; set; }

        public bool isKinematic
        {
            get { return bodyType == RigidbodyType2D.Kinematic; }
            set { bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // A Force-mode push changes velocity at once, scaled by the fixed step; Unity
            // accumulates forces and applies them in the next physics step.
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }

        public Transform transform
        {
            get { return collider == null ? null : collider.transform; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        private static readonly HashSet<(int, int)> _ignoredLayers = new HashSet<(int, int)>();
        private static List<(Collider2D, Collider2D)> _touching = new List<(Collider2D, Collider2D)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            var key = (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
            if (ignore)
            {
                _ignoredLayers.Add(key);
            }
            else
            {
                _ignoredLayers.Remove(key);
            }
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            return RaycastAll(origin, direction, float.PositiveInfinity);
        }

        /// <summary>Every collider the ray crosses within distance, nearest first; a zero direction tests the point.</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
        {
            var hits = new List<RaycastHit2D>();
            var dir = direction.normalized;
            // Every enabled collider is tested, triggers included and with no layer mask; Unity's
            // default query mask leaves out the Ignore Raycast layer.
            foreach (var collider in colliders())
            {
                var b = collider.bounds;
                float enter = 0f, exit = distance;
                if (!slab(origin.x, dir.x, b.min.x, b.max.x, ref enter, ref exit) || !slab(origin.y, dir.y, b.min.y, b.max.y, ref enter, ref exit))
                {
                    continue;
                }
                hits.Add(new RaycastHit2D { collider = collider, distance = enter });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static bool slab(float origin, float dir, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(dir) < 1e-6f)
            {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        private static List<Collider2D> colliders()
        {
            return PlayerLoop.SceneObjects(false).SelectMany(go => go.GetComponents<Collider2D>()).Where(c => c.enabled).ToList();
        }

        /// <summary>One physics step: move the bodies, then send the trigger messages.</summary>
        internal static void Step(float dt)
        {
            foreach (var body in PlayerLoop.SceneObjects(false).SelectMany(go => go.GetComponents<Rigidbody2D>()).ToList())
            {
                if (body.bodyType == RigidbodyType2D.Static)
                {
                    continue;
                }
                if (body.bodyType == RigidbodyType2D.Dynamic)
                {
                    // Gravity for 2D bodies comes from Physics.gravity here; Unity takes it from
                    // Physics2D.gravity, a separate setting.
                    body.velocity += (Vector2)Physics.gravity * body.gravityScale * dt;
                }
                body.transform.position += (Vector3)(body.velocity * dt);
            }

            // Only trigger overlaps are found: solid colliders are not pushed apart, and no
            // OnCollisionEnter2D, OnCollisionExit2D or OnTriggerStay2D message is sent, all of
            // which Unity does.
            var all = colliders();
            // Lists keep the pairs in scene order, so the messages come in the same order every run.
            var now = new List<(Collider2D, Collider2D)>();
            for (var i = 0; i < all.Count; i++)
            {
                for (var j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    if ((a.isTrigger || b.isTrigger)
                        && (a.gameObject.GetComponentInParent<Rigidbody2D>() != null || b.gameObject.GetComponentInParent<Rigidbody2D>() != null)
                        && !_ignoredLayers.Contains((Math.Min(a.gameObject.layer, b.gameObject.layer), Math.Max(a.gameObject.layer, b.gameObject.layer)))
                        && a.Overlaps(b))
                    {
                        now.Add((a, b));
                    }
                }
            }
            var before = _touching;
            _touching = now;
            foreach (var (a, b) in now.Where(p => !before.Contains(p)).ToList())
            {
                send(a, b, "OnTriggerEnter2D");
            }
            foreach (var (a, b) in before.Where(p => !now.Contains(p)).ToList())
            {
                send(a, b, "OnTriggerExit2D");
            }
        }

        private static void send(Collider2D a, Collider2D b, string message)
        {
            if (a && b)
            {
                PlayerLoop.SendToObject(a.gameObject, message, b);
                if (a && b)
                {
                    PlayerLoop.SendToObject(b.gameObject, message, a);
                }
            }
            else if (a)
            {
                PlayerLoop.SendToObject(a.gameObject, message, b);
            }
            else if (b)
            {
                PlayerLoop.SendToObject(b.gameObject, message, a);
            }
        }
    }
}
