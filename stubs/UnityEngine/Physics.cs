// Stand-in for the engine's physics queries: colliders (box, sphere, capsule) on layers,
// rays, box and sphere overlaps against the running ones, and gravity.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // The ray in the collider's unscaled local space; t stays the world distance.
        internal abstract bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal);

        internal abstract Vector3 ClosestPoint(Vector3 point);

        internal Vector3 Local(Vector3 world)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            Vector3 s = transform.lossyScale;
            return new Vector3(p.x / s.x, p.y / s.y, p.z / s.z);
        }

        internal Vector3 World(Vector3 local)
        {
            return transform.position + transform.rotation * Vector3.Scale(transform.lossyScale, local);
        }

        internal Vector3 LocalDirection(Vector3 world)
        {
            Vector3 d = Quaternion.Inverse(transform.rotation) * world;
            Vector3 s = transform.lossyScale;
            return new Vector3(d.x / s.x, d.y / s.y, d.z / s.z);
        }

        internal Vector3 WorldNormal(Vector3 local)
        {
            Vector3 s = transform.lossyScale;
            return (transform.rotation * new Vector3(local.x / s.x, local.y / s.y, local.z / s.z)).normalized;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 o = Local(origin);
            Vector3 d = LocalDirection(direction);
            float enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            Vector3 enterNormal = Vector3.zero;
            distance = 0f;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float half = size[axis] * 0.5f;
                if (Mathf.Abs(d[axis]) < 1e-9f)
                {
                    if (o[axis] < -half || o[axis] > half)
                    {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half - o[axis]) / d[axis];
                float t2 = (half - o[axis]) / d[axis];
                Vector3 n = Vector3.zero;
                n[axis] = t1 < t2 ? -1f : 1f;
                if (Mathf.Min(t1, t2) > enter)
                {
                    enter = Mathf.Min(t1, t2);
                    enterNormal = n;
                }
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            // A ray that starts inside the box does not hit it.
            if (enter > exit || enter < 0f || enter > maxDistance)
            {
                return false;
            }
            distance = enter;
            normal = WorldNormal(enterNormal);
            return true;
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 p = Local(point);
            for (int axis = 0; axis < 3; axis++)
            {
                p[axis] = Mathf.Clamp(p[axis], -size[axis] * 0.5f, size[axis] * 0.5f);
            }
            return World(p);
        }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            Vector3 c = World(Vector3.zero);
            // Only the x scale sizes the sphere here, while Unity scales the radius by the largest
            // absolute axis of lossyScale.
            float r = radius * transform.lossyScale.x;
            Vector3 m = origin - c;
            float b = Vector3.Dot(m, direction);
            float q = m.sqrMagnitude - r * r;
            distance = 0f;
            normal = Vector3.zero;
            float discriminant = b * b - q;
            if (q < 0f || discriminant < 0f)
            {
                return false;
            }
            distance = -b - Mathf.Sqrt(discriminant);
            normal = (origin + direction * distance - c).normalized;
            return distance >= 0f && distance <= maxDistance;
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 c = World(Vector3.zero);
            float r = radius * transform.lossyScale.x;
            Vector3 offset = point - c;
            return offset.magnitude <= r ? point : c + offset.normalized * r;
        }
    }

    // Upright capsule: a segment along the local y axis, swept by the radius.
    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;

        private void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            // The radius follows only the x scale and the capsule always lies along local y, while
            // Unity's CapsuleCollider takes the larger of the two cross axes and has a direction
            // setting.
            r = radius * transform.lossyScale.x;
            float half = Mathf.Max(0f, height * 0.5f * transform.lossyScale.y - r);
            Vector3 c = World(Vector3.zero);
            Vector3 up = transform.rotation * Vector3.up;
            a = c - up * half;
            b = c + up * half;
        }

        private static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude < 1e-9f ? 0f : Mathf.Clamp01(Vector3.Dot(p - a, ab) / ab.sqrMagnitude);
            return a + ab * t;
        }

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out float distance, out Vector3 normal)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            distance = 0f;
            normal = Vector3.zero;
            if ((origin - OnSegment(a, b, origin)).magnitude < r)
            {
                return false;
            }
            // Marches along the ray; fine enough for line-of-sight and contact checks.
            for (float t = 0f; t <= maxDistance; t += 0.05f)
            {
                Vector3 p = origin + direction * t;
                Vector3 axis = OnSegment(a, b, p);
                if ((p - axis).magnitude <= r)
                {
                    distance = t;
                    normal = (p - axis).normalized;
                    return true;
                }
            }
            return false;
        }

        internal override Vector3 ClosestPoint(Vector3 point)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            Vector3 axis = OnSegment(a, b, point);
            Vector3 offset = point - axis;
            return offset.magnitude <= r ? point : axis + offset.normalized * r;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }

    public static class Physics
    {
        /// <summary>
        /// Unity's default gravity is (0, -9.81, 0), but this stub starts at -30 on y.
        /// </summary>
        public static Vector3 gravity = new Vector3(0f, -30f, 0f);

        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers)
        {
            // UseGlobal leaves triggers out here, while in Unity it follows
            // Physics.queriesHitTriggers, which is true by default, so triggers are hit.
            return Engine.scene
                .Where(g => g.running && (layerMask & (1 << g.layer)) != 0)
                .SelectMany(g => g.components.OfType<Collider>())
                .Where(c => c.enabled && (!c.isTrigger || triggers == QueryTriggerInteraction.Collide))
                .ToList();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            direction = direction.normalized;
            hitInfo = default;
            bool found = false;
            foreach (Collider collider in Colliders(layerMask, queryTriggerInteraction))
            {
                if (collider.Raycast(origin, direction, maxDistance, out float distance, out Vector3 normal) && (!found || distance < hitInfo.distance))
                {
                    found = true;
                    hitInfo = new RaycastHit { point = origin + direction * distance, normal = normal, distance = distance };
                }
            }
            return found;
        }

        // Colliders touching the box, found by projecting between the two shapes in turn.
        internal static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            Vector3 InBox(Vector3 point)
            {
                Vector3 local = Quaternion.Inverse(orientation) * (point - center);
                for (int axis = 0; axis < 3; axis++)
                {
                    local[axis] = Mathf.Clamp(local[axis], -Mathf.Abs(halfExtents[axis]), Mathf.Abs(halfExtents[axis]));
                }
                return center + orientation * local;
            }

            bool Touches(Collider collider)
            {
                Vector3 point = center;
                for (int i = 0; i < 16; i++)
                {
                    Vector3 onCollider = collider.ClosestPoint(point);
                    point = InBox(onCollider);
                    if ((point - onCollider).sqrMagnitude < 1e-6f)
                    {
                        return true;
                    }
                }
                return false;
            }

            return Colliders(layerMask, QueryTriggerInteraction.Collide).Where(Touches).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Colliders(layerMask, queryTriggerInteraction)
                .Where(c => (c.ClosestPoint(position) - position).magnitude <= radius)
                .ToArray();
        }
    }
}
