// Stand-in for Unity's 2D physics queries and bodies (Physics2D, Collider2D, BoxCollider2D,
// Rigidbody2D, RaycastHit2D). Queries are computed against every active box collider in the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        /// <summary>
        /// Rotation and scale of the transform are ignored here; in Unity a box collider turns and
        /// scales with its transform.
        /// </summary>
        internal Vector2 Min => (Vector2)transform.position + offset - size * 0.5f;
        internal Vector2 Max => (Vector2)transform.position + offset + size * 0.5f;
    }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType { get; set; }
        public float mass { get; set; } = 1f;
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            // bodyType is not checked here; in Unity forces move only a Dynamic body.
            velocity += force / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            // Torque is divided by mass here; Unity divides it by the body's rotational inertia.
            angularVelocity += torque / mass * (mode == ForceMode2D.Impulse ? 1f : Time.fixedDeltaTime);
        }
    }

    public static class Physics2D
    {
        private static IEnumerable<BoxCollider2D> Boxes() => Object.FindObjectsOfType<BoxCollider2D>().Where(b => b.enabled);

        /// <summary>
        /// Every box the ray enters within distance, nearest first; a box holding the origin is hit
        /// at distance 0.
        /// </summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            Vector2 d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (BoxCollider2D box in Boxes())
            {
                float enter = 0f, exit = distance;
                if (Slab(origin.x, d.x, box.Min.x, box.Max.x, ref enter, ref exit) && Slab(origin.y, d.y, box.Min.y, box.Max.y, ref enter, ref exit))
                {
                    hits.Add(new RaycastHit2D { collider = box, distance = enter });
                }
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        private static bool Slab(float origin, float dir, float min, float max, ref float enter, ref float exit)
        {
            if (Math.Abs(dir) < 1e-8f) return origin >= min && origin <= max;
            float t1 = (min - origin) / dir, t2 = (max - origin) / dir;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }

        /// <summary>
        /// Boxes overlapping a box of the given size turned by angle degrees, by separating axes.
        /// </summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle)
        {
            float rad = angle * Mathf.Deg2Rad;
            var u = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));
            var v = new Vector2(-u.y, u.x);
            Vector2[] corners =
            {
                point + u * (size.x * 0.5f) + v * (size.y * 0.5f), point + u * (size.x * 0.5f) - v * (size.y * 0.5f),
                point - u * (size.x * 0.5f) + v * (size.y * 0.5f), point - u * (size.x * 0.5f) - v * (size.y * 0.5f)
            };
            return Boxes().Where(box =>
            {
                Vector2 min = box.Min, max = box.Max;
                Vector2[] boxCorners = { min, max, new Vector2(min.x, max.y), new Vector2(max.x, min.y) };
                foreach (Vector2 axis in new[] { Vector2.right, Vector2.up, u, v })
                {
                    float aMin = corners.Min(c => Vector2.Dot(c, axis)), aMax = corners.Max(c => Vector2.Dot(c, axis));
                    float bMin = boxCorners.Min(c => Vector2.Dot(c, axis)), bMax = boxCorners.Max(c => Vector2.Dot(c, axis));
                    if (aMax < bMin || bMax < aMin) return false;
                }
                return true;
            }).ToArray<Collider2D>();
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return Boxes().Where(box =>
            {
                var closest = new Vector2(Mathf.Clamp(point.x, box.Min.x, box.Max.x), Mathf.Clamp(point.y, box.Min.y, box.Max.y));
                return Vector2.Distance(closest, point) <= radius;
            }).ToArray<Collider2D>();
        }
    }
}
