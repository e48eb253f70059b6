// Stand-in for Photon Fusion's lag compensation: raycasts against Hitbox capsules (and, on request, the physics colliders).
using System;
using UnityEngine;

namespace Fusion
{
    [Flags]
    public enum HitOptions
    {
        None = 0,
        IncludePhysX = 1 << 0,
        IgnoreInputAuthority = 1 << 3,
    }

    /// <summary>
    /// Has no surface normal or collider field, both of which Fusion's hit reports.
    /// </summary>
    public struct LagCompensatedHit
    {
        public Vector3 Point;
        public float Distance;
        public GameObject GameObject;
        public Hitbox Hitbox;
    }

    // A vertical-by-default capsule on its object: centre at Offset, half the total height CapsuleExtents.
    public class Hitbox : MonoBehaviour
    {
        /// <summary>
        /// Only a capsule shape exists in this stub, while Fusion's Hitbox can also be a box or a
        /// sphere, chosen by its type.
        /// </summary>
        public float CapsuleRadius = 0.5f;
        public float CapsuleExtents = 1f;
        public Vector3 Offset;
    }

    public class HitboxManager
    {
        private readonly NetworkRunner runner;

        internal HitboxManager(NetworkRunner runner)
        {
            this.runner = runner;
        }

        /// <summary>
        /// Tests hitboxes where they stand now, with no rewind to the tick the player saw, unlike
        /// Fusion, which checks them as they were in that player's view.
        /// </summary>
        public bool Raycast(Vector3 origin, Vector3 direction, float length, PlayerRef player, out LagCompensatedHit hit,
            int layerMask = -1, HitOptions options = HitOptions.None,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hit = default;
            hit.Distance = float.MaxValue;
            if (direction.sqrMagnitude < 1e-12f || length <= 0f) return false;
            direction = direction.normalized;

            bool skipOwn = (options & HitOptions.IgnoreInputAuthority) != 0 && player.IsRealPlayer;
            foreach (var obj in runner.SpawnedObjects)
            {
                if (obj == null || !obj.IsValid) continue;
                if (skipOwn && obj.InputAuthority == player) continue;

                foreach (var hitbox in obj.GetComponentsInChildren<Hitbox>())
                {
                    if (hitbox == null || !hitbox.isActiveAndEnabled) continue;
                    if ((layerMask & (1 << hitbox.gameObject.layer)) == 0) continue;

                    if (RayCapsule(origin, direction, length, hitbox, out float distance) && distance < hit.Distance)
                    {
                        hit = new LagCompensatedHit
                        {
                            Point = origin + direction * distance,
                            Distance = distance,
                            GameObject = hitbox.gameObject,
                            Hitbox = hitbox,
                        };
                    }
                }
            }

            if ((options & HitOptions.IncludePhysX) != 0
                && Physics.Raycast(origin, direction, out RaycastHit physicsHit, length, layerMask, queryTriggerInteraction)
                && physicsHit.distance < hit.Distance)
            {
                hit = new LagCompensatedHit
                {
                    Point = physicsHit.point,
                    Distance = physicsHit.distance,
                    GameObject = physicsHit.collider.gameObject,
                };
            }

            if (hit.GameObject == null)
            {
                hit = default;
                return false;
            }

            return true;
        }

        // First entry of the ray into the capsule within length; a ray starting inside does not hit it.
        private static bool RayCapsule(Vector3 origin, Vector3 direction, float length, Hitbox hitbox, out float distance)
        {
            distance = 0f;
            Transform t = hitbox.transform;
            float radius = Mathf.Max(0f, hitbox.CapsuleRadius);
            float half = Mathf.Max(0f, hitbox.CapsuleExtents - radius);
            Vector3 axis = t.rotation * Vector3.up;
            Vector3 center = t.position + t.rotation * hitbox.Offset;
            Vector3 a = center - axis * half;
            Vector3 b = center + axis * half;

            if (DistanceToSegmentSqr(origin, a, axis, 2f * half) <= radius * radius) return false;

            float best = float.MaxValue;

            // The side: an infinite cylinder around the axis, kept where it lies between the caps.
            Vector3 m = origin - a;
            Vector3 dPerp = direction - axis * Vector3.Dot(direction, axis);
            Vector3 mPerp = m - axis * Vector3.Dot(m, axis);
            float qa = Vector3.Dot(dPerp, dPerp);
            if (qa > 1e-9f)
            {
                float qb = 2f * Vector3.Dot(mPerp, dPerp);
                float qc = Vector3.Dot(mPerp, mPerp) - radius * radius;
                float disc = qb * qb - 4f * qa * qc;
                if (disc >= 0f)
                {
                    float tc = (-qb - Mathf.Sqrt(disc)) / (2f * qa);
                    float along = Vector3.Dot(m + direction * tc, axis);
                    if (tc >= 0f && along >= 0f && along <= 2f * half) best = tc;
                }
            }

            // The caps: a sphere at each end of the segment.
            best = Mathf.Min(best, RaySphere(origin, direction, a, radius));
            best = Mathf.Min(best, RaySphere(origin, direction, b, radius));

            if (best > length) return false;
            distance = best;
            return true;
        }

        private static float RaySphere(Vector3 origin, Vector3 direction, Vector3 center, float radius)
        {
            Vector3 m = origin - center;
            float b = Vector3.Dot(m, direction);
            float c = Vector3.Dot(m, m) - radius * radius;
            float disc = b * b - c;
            if (disc < 0f) return float.MaxValue;
            float t = -b - Mathf.Sqrt(disc);
            return t >= 0f ? t : float.MaxValue;
        }

        private static float DistanceToSegmentSqr(Vector3 point, Vector3 start, Vector3 axis, float segmentLength)
        {
            float along = Mathf.Clamp(Vector3.Dot(point - start, axis), 0f, segmentLength);
            return (point - (start + axis * along)).sqrMagnitude;
        }
    }
}
