// Stand-in for UnityEngine's physics: box and capsule colliders, ray and sphere casts, the character controller
// (the engine cannot be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal,
        Ignore,
        Collide
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal bool Queryable => !destroyed && enabled && gameObject.activeInHierarchy && !gameObject.isAsset;

        // Where a ray (or a sphere of the given radius swept along it) first touches this collider.
        // A shape that already contains the start is not hit.
        internal abstract bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance,
            out Vector3 normal);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        // Axis-aligned: centre and size scaled by the object's scale, rotation not applied.
        public Bounds bounds
        {
            get
            {
                // Unity's Collider.bounds is the world-space box that encloses the rotated
                // collider; here a rotated BoxCollider keeps its unrotated extent, so raycasts,
                // sphere casts and CharacterController.Move all treat it as unrotated.
                Vector3 scale = transform.lossyScale;
                Vector3 s = Vector3.Scale(scale, size);
                return new Bounds(transform.position + Vector3.Scale(scale, center),
                    new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, out float distance,
            out Vector3 normal)
        {
            Bounds b = bounds;
            // Growing the box by the radius on every axis makes a sphere cast meet edges and
            // corners as if they were square, so near them it hits sooner than in Unity, where the
            // swept sphere rounds them off.
            Vector3 min = b.min - Vector3.one * radius, max = b.max + Vector3.one * radius;
            distance = 0f;
            normal = Vector3.zero;
            if (origin.x > min.x && origin.x < max.x && origin.y > min.y && origin.y < max.y && origin.z > min.z
                && origin.z < max.z)
            {
                return false;
            }
            float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
            int axisNear = -1;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = origin[axis], d = direction[axis], lo = min[axis], hi = max[axis];
                if (Math.Abs(d) < 1e-9f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tNear)
                {
                    tNear = t1;
                    axisNear = axis;
                }
                tFar = Math.Min(tFar, t2);
                if (tNear > tFar) return false;
            }
            if (axisNear < 0 || tNear < 0f || tNear > maxDistance) return false;
            distance = tNear;
            var n = Vector3.zero;
            n[axisNear] = direction[axisNear] > 0f ? -1f : 1f;
            normal = n;
            return true;
        }
    }

    public class CharacterController : Collider
    {
        private const float Skin = 0.001f;

        public Vector3 center { get; set; } = Vector3.zero;
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public float stepOffset { get; set; } = 0.3f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        // A vertical capsule: world centre, radius and full height.
        private void Shape(Vector3 position, out Vector3 worldCenter, out float r, out float h)
        {
            Vector3 scale = transform.lossyScale;
            worldCenter = position + Vector3.Scale(scale, center);
            r = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.z));
            h = Math.Max(height * Math.Abs(scale.y), r * 2f);
        }

        internal override bool Cast(Vector3 origin, Vector3 direction, float castRadius, float maxDistance,
            out float distance, out Vector3 normal)
        {
            Shape(transform.position, out Vector3 c, out float r, out float h);
            float R = r + castRadius;
            var p0 = new Vector3(c.x, c.y - (h * 0.5f - r), c.z);
            var p1 = new Vector3(c.x, c.y + (h * 0.5f - r), c.z);
            distance = 0f;
            normal = Vector3.zero;
            if ((origin - ClosestOnAxis(origin, p0, p1)).sqrMagnitude < R * R) return false;

            float best = float.PositiveInfinity;
            // the side of the cylinder
            float ox = origin.x - c.x, oz = origin.z - c.z;
            float a = direction.x * direction.x + direction.z * direction.z;
            if (a > 1e-12f)
            {
                float b = 2f * (ox * direction.x + oz * direction.z);
                float k = ox * ox + oz * oz - R * R;
                float disc = b * b - 4f * a * k;
                if (disc >= 0f)
                {
                    float t = (-b - MathF.Sqrt(disc)) / (2f * a);
                    float y = origin.y + direction.y * t;
                    if (t >= 0f && y >= p0.y && y <= p1.y) best = t;
                }
            }
            // the two caps
            foreach (Vector3 cap in new[] { p0, p1 })
            {
                if (RaySphere(origin, direction, cap, R, out float t) && t < best) best = t;
            }
            if (float.IsPositiveInfinity(best) || best > maxDistance) return false;
            distance = best;
            Vector3 at = origin + direction * best;
            normal = (at - ClosestOnAxis(at, p0, p1)).normalized;
            return true;
        }

        private static Vector3 ClosestOnAxis(Vector3 p, Vector3 p0, Vector3 p1) =>
            new Vector3(p0.x, Mathf.Clamp(p.y, p0.y, p1.y), p0.z);

        private static bool RaySphere(Vector3 origin, Vector3 direction, Vector3 centre, float r, out float t)
        {
            Vector3 m = origin - centre;
            float b = Vector3.Dot(m, direction);
            float c = m.sqrMagnitude - r * r;
            t = 0f;
            if (c > 0f && b > 0f) return false;
            float disc = b * b - c;
            if (disc < 0f) return false;
            t = -b - MathF.Sqrt(disc);
            return t >= 0f;
        }

        // Moves, stopping on boxes: along x and z first (stepping onto low ledges), then up or down,
        // where landing on a box's top grounds the controller.
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                Debug.LogWarning("CharacterController.Move called on inactive controller");
                return CollisionFlags.None;
            }
            Vector3 start = transform.position;
            Vector3 pos = start;
            var flags = CollisionFlags.None;
            // Only enabled, non-trigger BoxColliders block the controller in this stub; Unity's
            // CharacterController is also stopped by other collider shapes, including other
            // controllers.
            List<BoxCollider> boxes = Physics.SolidBoxes(gameObject);

            pos = MoveHorizontal(pos, new Vector3(motion.x, 0f, 0f), boxes, ref flags);
            pos = MoveHorizontal(pos, new Vector3(0f, 0f, motion.z), boxes, ref flags);
            pos = MoveVertical(pos, motion.y, boxes, ref flags);

            transform.position = pos;
            float dt = Time.deltaTime > 0f ? Time.deltaTime : Time.FrameStep;
            velocity = (pos - start) / dt;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        private Vector3 MoveHorizontal(Vector3 pos, Vector3 delta, List<BoxCollider> boxes, ref CollisionFlags flags)
        {
            if (delta.sqrMagnitude < 1e-12f) return pos;
            Vector3 target = pos + delta;
            BoxCollider blocker = Overlapping(target, boxes, out float climb);
            if (blocker == null) return target;
            if (climb <= stepOffset + Skin && Overlapping(target + Vector3.up * (climb + Skin), boxes, out _) == null)
            {
                return target + Vector3.up * (climb + Skin);
            }
            // Slide up to the contact.
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 12; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (Overlapping(pos + delta * mid, boxes, out _) == null) lo = mid;
                else hi = mid;
            }
            flags |= CollisionFlags.Sides;
            return Overlapping(pos, boxes, out _) == null ? pos + delta * lo : pos;
        }

        private Vector3 MoveVertical(Vector3 pos, float dy, List<BoxCollider> boxes, ref CollisionFlags flags)
        {
            Shape(pos, out Vector3 c0, out _, out float h);
            float oldBottom = c0.y - h * 0.5f;
            Vector3 target = pos + new Vector3(0f, dy, 0f);
            foreach (BoxCollider box in boxes)
            {
                if (!OverlapsBox(target, box.bounds)) continue;
                Bounds b = box.bounds;
                Shape(target, out Vector3 c, out _, out _);
                float bottom = c.y - h * 0.5f, top = c.y + h * 0.5f;
                bool fromAbove = oldBottom >= b.max.y - Math.Max(stepOffset, h * 0.5f);
                if (dy <= 0f || fromAbove)
                {
                    if (dy > 0f && bottom >= b.max.y) continue;
                    target.y += b.max.y - bottom;
                    flags |= CollisionFlags.Below;
                }
                else
                {
                    target.y -= top - b.min.y;
                    flags |= CollisionFlags.Above;
                }
            }
            return target;
        }

        private BoxCollider Overlapping(Vector3 pos, List<BoxCollider> boxes, out float climb)
        {
            climb = 0f;
            Shape(pos, out Vector3 c, out _, out float h);
            float bottom = c.y - h * 0.5f;
            foreach (BoxCollider box in boxes)
            {
                Bounds b = box.bounds;
                if (OverlapsBox(pos, b))
                {
                    climb = b.max.y - bottom;
                    return box;
                }
            }
            return null;
        }

        // The capsule is treated as an upright cylinder against the box, with a small skin so that
        // resting on a top or touching a side is not an overlap.
        private bool OverlapsBox(Vector3 pos, Bounds b)
        {
            Shape(pos, out Vector3 c, out float r, out float h);
            float bottom = c.y - h * 0.5f, top = c.y + h * 0.5f;
            if (bottom >= b.max.y - Skin || top <= b.min.y + Skin) return false;
            float dx = Mathf.Clamp(c.x, b.min.x, b.max.x) - c.x;
            float dz = Mathf.Clamp(c.z, b.min.z, b.max.z) - c.z;
            float rr = r - Skin;
            return dx * dx + dz * dz < rr * rr;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool queriesHitTriggers { get; set; } = true;

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        /// <summary>
        /// Hits come back sorted nearest first and are cut to the array's length, so the nearest
        /// ones are kept; Unity documents the order of RaycastNonAlloc and SphereCastNonAlloc
        /// results as undefined, so code that relies on this order can behave differently in the
        /// engine.
        /// </summary>
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Fill(Cast(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), results);

        private static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // Every collider touched along the ray (a sphere of radius when radius > 0), nearest first.
        internal static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
            QueryTriggerInteraction query)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f || maxDistance < 0f) return hits;
            Vector3 dir = direction.normalized;
            bool hitTriggers = query == QueryTriggerInteraction.Collide
                || (query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            foreach (Collider col in Engine.Colliders())
            {
                if (!col.Queryable || (col.isTrigger && !hitTriggers)) continue;
                if ((layerMask & (1 << col.gameObject.layer)) == 0) continue;
                if (!col.Cast(origin, dir, radius, maxDistance, out float distance, out Vector3 normal)) continue;
                // The surface normal from Collider.Cast is used to place the contact point but is
                // not stored, because this RaycastHit has no normal member, unlike Unity's.
                hits.Add(new RaycastHit
                {
                    point = origin + dir * distance - normal * radius,
                    distance = distance,
                    collider = col
                });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        internal static List<BoxCollider> SolidBoxes(GameObject except)
        {
            var list = new List<BoxCollider>();
            foreach (Collider col in Engine.Colliders())
            {
                if (col is BoxCollider box && box.Queryable && !box.isTrigger && box.gameObject != except) list.Add(box);
            }
            return list;
        }
    }
}
