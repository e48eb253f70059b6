using System.Collections.Generic;
using UnityEngine;

namespace DradeNor.Networking
{
    /// <summary>
    /// Marks where fighters appear when a match starts.
    /// </summary>
    public class SpawnPoint : MonoBehaviour
    {
        [Tooltip("Lifts the spawn slightly so players don't start inside the ground.")]
        [SerializeField] private float groundClearance = 0.1f;

        public Vector3 SpawnPosition => transform.position + Vector3.up * groundClearance;
        public Quaternion SpawnRotation => Quaternion.Euler(0f, transform.eulerAngles.y, 0f);

        public static IReadOnlyList<SpawnPoint> All => active;

        private static readonly List<SpawnPoint> active = new List<SpawnPoint>();

        private void OnEnable()
        {
            active.Add(this);
            // Discovery order is whatever the scene hierarchy happens to give us;
            // sort it by name so every client agrees on the order of the pads.
            active.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        }

        private void OnDisable() => active.Remove(this);

        /// <summary>Round-robin over the authored pads, wrapping for games larger than the pad count.</summary>
        public static void GetSpawnPose(int index, out Vector3 position, out Quaternion rotation)
        {
            index = Mathf.Abs(index);
            if (active.Count > 0)
            {
                var point = active[index % active.Count];
                if (point != null)
                {
                    position = point.SpawnPosition;
                    rotation = point.SpawnRotation;
                    return;
                }
            }

            // No pads in the scene; scatter players around the middle instead.
            float angle = index * 137.5f * Mathf.Deg2Rad;
            position = new Vector3(Mathf.Cos(angle) * 6f, 1f, Mathf.Sin(angle) * 6f);
            rotation = Quaternion.LookRotation(new Vector3(-position.x, 0f, -position.z).normalized, Vector3.up);
        }

        private void OnDrawGizmos()
        {
            var pos = SpawnPosition;
            Gizmos.color = new Color(0.3f, 1f, 0.5f, 0.9f);
            Gizmos.DrawWireSphere(pos + Vector3.up, 0.5f);
            Gizmos.DrawLine(pos, pos + Vector3.up * 2f);

            // Arrow showing which way the player will face.
            Gizmos.color = new Color(0.4f, 0.7f, 1f, 0.9f);
            var look = SpawnRotation * Vector3.forward;
            Vector3 tip = pos + look * 1.5f + Vector3.up;
            Gizmos.DrawLine(pos + Vector3.up, tip);
            Gizmos.DrawLine(tip, tip - SpawnRotation * new Vector3(0.3f, 0, 0.4f));
            Gizmos.DrawLine(tip, tip - SpawnRotation * new Vector3(-0.3f, 0, 0.4f));
        }
    }
}
