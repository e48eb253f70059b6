using System.Collections.Generic;
using Fusion;
using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Scatters power-ups around the arena and keeps a steady number of them up.
    ///
    /// Put this on an empty object in the level and point it at the orb prefab. It needs
    /// nothing else — the ground is found with a raycast, so it works on any lake shape.
    /// </summary>
    public class PowerUpSpawner : NetworkBehaviour
    {
        [Header("What to spawn")]
        [Tooltip("Prefab asset with a NetworkObject and PowerUpOrb.")]
        [SerializeField] private NetworkObject orbPrefab;

        [Header("How many")]
        [SerializeField] private int maxOrbs = 10;
        [SerializeField] private float spawnInterval = 7f;
        [Tooltip("How many orbs can appear per interval.")]
        [SerializeField] private int spawnBatch = 3;

        [Header("Where")]
        [SerializeField] private float spawnRadius = 40f;
        [SerializeField] private float dropHeight = 30f;
        [SerializeField] private LayerMask groundMask = ~0;
        [SerializeField] private float heightAboveGround = 1.2f;

        [Header("Mix")]
        [Tooltip("Relative chance of each power, matching the order below. The bigger versions are rarer on purpose.")]
        [SerializeField] private float[] weights = { 1, 1, 0.5f, 1, 1, 0.5f, 1, 1, 0.7f, 0.4f, 1, 0.8f, 1 };

        private static readonly PowerType[] SpawnableTypes =
        {
            PowerType.DoubleShot, PowerType.TripleShot, PowerType.QuadShot,
            PowerType.Laser, PowerType.Cannon, PowerType.DoubleCannon,
            PowerType.Heal,
            PowerType.SpeedUp, PowerType.SpeedUp2, PowerType.SpeedUp3,
            PowerType.Spring, PowerType.ZeroG, PowerType.Magnet,
        };

        private readonly List<NetworkObject> spawned = new List<NetworkObject>();
        private TickTimer spawnTimer;
        private bool warnedAboutGround;

        public override void Spawned()
        {
            if (!HasStateAuthority) return;

            if (orbPrefab == null)
            {
                Debug.LogError("PowerUpSpawner: no orb prefab assigned — nothing will spawn.", this);
                return;
            }
            if (orbPrefab.gameObject.scene.IsValid())
            {
                Debug.LogError("PowerUpSpawner: Orb Prefab points at '" + orbPrefab.name +
                               "' in the scene. Drag the prefab asset from the Project window instead.", this);
                return;
            }
            if (orbPrefab.GetComponent<PowerUpOrb>() == null)
            {
                Debug.LogError("PowerUpSpawner: '" + orbPrefab.name + "' has no PowerUpOrb component.", this);
                return;
            }

            for (int i = 0; i < maxOrbs; i++) SpawnOne();

            spawnTimer = TickTimer.CreateFromSeconds(Runner, spawnInterval);
        }

        public override void FixedUpdateNetwork()
        {
            // The timer only runs once Spawned has found a usable prefab.
            if (!HasStateAuthority || !spawnTimer.IsRunning) return;

            // Forget orbs that were collected so the count tracks what's actually on the lake.
            spawned.RemoveAll(orb => orb == null || !orb.IsValid);

            if (!spawnTimer.ExpiredOrNotRunning(Runner)) return;
            spawnTimer = TickTimer.CreateFromSeconds(Runner, spawnInterval);

            for (int i = 0; i < spawnBatch && spawned.Count < maxOrbs; i++)
                SpawnOne();
        }

        private void SpawnOne()
        {
            if (!TryFindSpawnPosition(out Vector3 position)) return;

            PowerType type = PickType();

            // Fusion sends the initial state WITH the spawn packet, so assigning the type after
            // Spawn() would mean clients see the default orb first and then watch it change.
            try
            {
                NetworkObject orb = Runner.Spawn(orbPrefab, position, Quaternion.identity, null,
                    (runner, obj) => { if (obj.TryGetComponent<PowerUpOrb>(out var o)) o.PowerIndex = (byte)type; });

                if (orb != null) spawned.Add(orb);
            }
            // Fusion throws once the network object cap is reached — don't let that kill the
            // game loop, just try again next interval.
            catch (System.Exception e)
            {
                Debug.LogWarning("PowerUpSpawner: could not spawn an orb — " + e.Message, this);
            }
        }

        private PowerType PickType()
        {
            float total = 0f;
            for (int i = 0; i < SpawnableTypes.Length; i++) total += WeightAt(i);
            if (total <= 0f) return PowerType.Heal;

            float roll = Random.value * total;
            for (int i = 0; i < SpawnableTypes.Length; i++)
            {
                roll -= WeightAt(i);
                if (roll <= 0f) return SpawnableTypes[i];
            }
            return SpawnableTypes[SpawnableTypes.Length - 1];
        }

        private float WeightAt(int index) =>
            (weights != null && index < weights.Length) ? Mathf.Max(0f, weights[index]) : 1f;

        private bool TryFindSpawnPosition(out Vector3 position)
        {
            for (int attempt = 0; attempt < 8; attempt++)
            {
                Vector2 offset = Random.insideUnitCircle * spawnRadius;
                Vector3 from = transform.position + new Vector3(offset.x, dropHeight, offset.y);

                if (Physics.Raycast(from, Vector3.down, out RaycastHit hit, dropHeight * 3f, groundMask,
                        QueryTriggerInteraction.Ignore))
                {
                    position = hit.point + Vector3.up * heightAboveGround;
                    return true;
                }
            }

            // No ground hit — most likely the mask is wrong. Say so once rather than silently
            // failing forever.
            if (!warnedAboutGround)
            {
                warnedAboutGround = true;
                Debug.LogWarning("PowerUpSpawner: no ground under the spawn area — check Ground Mask and Spawn Radius. Dropping orbs at the spawner instead.", this);
            }

            position = transform.position + Vector3.up * heightAboveGround;
            return true;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0.8f, 0.4f, 1f, 0.35f);
            Gizmos.DrawWireSphere(transform.position, spawnRadius);
        }
    }
}
