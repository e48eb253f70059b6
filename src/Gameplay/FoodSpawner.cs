/*
 * Keeps a networked arena stocked with food pickups and turns damage into scattered food. On the
 * state authority, Spawned fills the arena to targetCount at random ground points within
 * spawnRadius; FixedUpdateNetwork then prunes eaten entries from the spawned list and adds one
 * piece each time respawnTimer expires. Every peer subscribes to PlayerSize.Damaged, but only the
 * authority spawns the dropped food, which joins the same list and so counts toward the target.
 * Positions come from downward raycasts against groundMask, and each spawn sets
 * FoodPickup.TierIndex before the object appears.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Keeps the arena stocked with food.
    ///
    /// Place one of these anywhere in the scene, give it the food prefab, a
    /// target count, and the ground it may spawn on.
    /// </summary>
    public class FoodSpawner : NetworkBehaviour
    {
        [Header("What to spawn")]
        [Tooltip("Prefab asset with a NetworkObject and FoodPickup.")]
        [SerializeField] private NetworkObject foodPrefab;

        [Header("Tier mix")]
        [Tooltip("Relative chance of small food (1 bullet).")]
        [SerializeField] private float smallWeight = 6f;
        [Tooltip("Relative chance of medium food (3 bullets).")]
        [SerializeField] private float mediumWeight = 3f;
        [Tooltip("Relative chance of large food (8 bullets).")]
        [SerializeField] private float largeWeight = 1f;

        [Header("How much")]
        [SerializeField] private int targetCount = 40;
        [Tooltip("Seconds between replacing eaten food.")]
        [SerializeField] private float respawnInterval = 1.5f;

        [Header("Dropped energy")]
        [Tooltip("Spill a player's lost energy onto the ground when they're shot.")]
        [SerializeField] private bool dropEnergyOnDamage = true;

        [Tooltip("How far from the victim the dropped food lands — far enough that they can't just re-eat it on the spot.")]
        [SerializeField] private Vector2 dropDistanceRange = new Vector2(5f, 8f);

        [Tooltip("Most pieces one hit can scatter.")]
        [SerializeField] private int maxDropsPerHit = 6;

        [Tooltip("Size per bullet — keep equal to the shooter's Shot Cost.")]
        [SerializeField] private float sizePerBullet = 0.02f;
        
        [Header("Where")]
        [Tooltip("Radius around this object that food spawns in.")]
        [SerializeField] private float spawnRadius = 40f;

        [Tooltip("Height food is dropped from when looking for the ground.")]
        [SerializeField] private float dropHeight = 30f;

        [SerializeField] private LayerMask groundMask = ~0;
        [SerializeField] private float heightAboveGround = 0.5f;

        /// <summary>
        /// Live food this spawner created, both regular and dropped. Its count is compared with
        /// targetCount, so dropped food that is still lying around holds back regular respawns.
        /// </summary>
        private readonly List<NetworkObject> spawned = new List<NetworkObject>();
        private TickTimer respawnTimer;

        public override void Spawned()
        {
            // Subscribed on every peer, before the authority check. OnPlayerDamaged does its own
            // HasStateAuthority check, so only the host spawns drops.
            PlayerSize.Damaged += OnPlayerDamaged;

            if (!HasStateAuthority)
            {
                return;
            }

            if (foodPrefab == null)
            {
                Debug.LogError("FoodSpawner: no food prefab assigned.", this);
                return;
            }

            // A prefab asset has no valid scene, so a valid scene here means the field references
            // an instance placed in the level.
            if (foodPrefab.gameObject.scene.IsValid())
            {
                Debug.LogError(
                    $"FoodSpawner: Food Prefab points at '{foodPrefab.name}' in the scene. "
                    + "Drag the prefab asset from the Project window instead.", this);
                return;
            }

            for (int i = 0; i < targetCount; i++)
            {
                SpawnOne();
            }

            // Started only after the prefab checks pass. An early return above leaves the timer
            // not running, which FixedUpdateNetwork treats as "do nothing".
            respawnTimer = TickTimer.CreateFromSeconds(Runner, respawnInterval);
        }

        public override void FixedUpdateNetwork()
        {
            // The timer only runs once Spawned has found a usable prefab.
            if (!HasStateAuthority || !respawnTimer.IsRunning)
            {
                return;
            }

            // Drop references to food that has been eaten.
            spawned.RemoveAll(food => food == null || !food.IsValid);

            // The list is pruned every tick, but at most one piece is added per interval. With the
            // defaults, refilling after 10 pieces are eaten takes about 15 seconds.
            if (!respawnTimer.ExpiredOrNotRunning(Runner))
            {
                return;
            }

            respawnTimer = TickTimer.CreateFromSeconds(Runner, respawnInterval);

            if (spawned.Count < targetCount)
            {
                SpawnOne();
            }
        }

        private void SpawnOne()
        {
            // After eight missed raycasts nothing is spawned. The next timer expiry simply tries
            // again.
            if (!TryFindSpawnPosition(out Vector3 position))
            {
                return;
            }

            int tier = PickTier();

            try
            {
                // Failures from Runner.Spawn are logged as warnings rather than thrown, so one bad
                // spawn cannot abort the initial fill loop in Spawned.
                var food = Runner.Spawn(
                    foodPrefab,
                    position,
                    Quaternion.Euler(0f, Random.Range(0f, 360f), 0f),
                    onBeforeSpawned: (runner, spawnedObject) =>
                    {
                        if (spawnedObject.TryGetComponent<FoodPickup>(out var pickup))
                        {
                            // Set before the network object becomes visible to
                            // everyone, so nobody's bullet count has to catch up.
                            pickup.TierIndex = tier;
                        }
                    });

                if (food != null)
                {
                    spawned.Add(food);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"FoodSpawner: could not spawn food — {e.Message}", this);
            }
        }
        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            // Despawned and OnDisable both unsubscribe. Removing a handler that is no longer
            // attached does nothing in C#, so running both is harmless.
            PlayerSize.Damaged -= OnPlayerDamaged;
        }

        private void OnDisable()
        {
            PlayerSize.Damaged -= OnPlayerDamaged;
        }

        // ------------------------------------------------------------------
        // Dropped energy
        // ------------------------------------------------------------------

        /// <summary>
        /// Scatters a victim's lost bullets as pickups around them.
        ///
        /// This is what stops a fight drifting to a halt: without it, food only
        /// ever arrives through the respawn timer, so two players chasing each
        /// other each have nowhere to go, while a player hiding can keep
        /// collecting forever. Shooting someone now feeds the aggressive
        /// player.
        /// </summary>
        private void OnPlayerDamaged(PlayerSize victim, float sizeLost)
        {                       
            // Without a prefab there is nothing to drop. The spawner still receives the event
            // because the subscription happens before the prefab checks.
            if (!dropEnergyOnDamage || !HasStateAuthority || foodPrefab == null || victim == null)
            {
                return;
            }

            // The Max keeps a zero or negative sizePerBullet from causing a division by zero.
            // Flooring drops any fraction of a bullet.
            int bulletsLost = Mathf.FloorToInt(sizeLost / Mathf.Max(sizePerBullet, 0.0001f));
            if (bulletsLost <= 0)
            {
                return;
            }

            // Each drop is worth about three shots, up to the per-hit limit.
            int drops = Mathf.Clamp(Mathf.CeilToInt(bulletsLost / 3f), 1, maxDropsPerHit);

            for (int i = 0; i < drops; i++)
            {
                // Spaces the drops evenly around a circle, then shifts each one by a random offset
                // of up to one radian so the pattern is not the same every hit.
                float angle = (i / (float)drops) * Mathf.PI * 2f + Random.value;
                float distance = Random.Range(dropDistanceRange.x, dropDistanceRange.y);

                var around = victim.transform.position
                    + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;

                // A drop whose raycast finds no ground is skipped rather than retried, so a hit
                // can produce fewer pieces than drops.
                if (!TryDropOnGround(around, out Vector3 position))
                {
                    continue;
                }

                // Integer division sets the value per piece. With 25 bullets over 6 drops, 25/6 =
                // 4, so every piece is Small; with 80 bullets over 6 drops, 80/6 = 13, which
                // reaches Large.
                int tier = (int)(bulletsLost / drops >= 12 ? FoodTier.Large : bulletsLost / drops >= 6 ? FoodTier.Medium : FoodTier.Small);

                var food = Runner.Spawn(
                    foodPrefab,
                    position,
                    Quaternion.Euler(0f, Random.Range(0f, 360f), 0f),
                    onBeforeSpawned: (runner, spawnedObject) =>
                    {
                        // tier is declared inside the loop, so each lambda captures that
                        // iteration's value.
                        if (spawnedObject.TryGetComponent<FoodPickup>(out var pickup))
                        {
                            pickup.TierIndex = tier;
                        }
                    });

                if (food != null)
                {
                    spawned.Add(food);
                }
            }
        }

        private bool TryDropOnGround(Vector3 around, out Vector3 position)
        {
            // The ray starts dropHeight above the point and is dropHeight*3 long, so it can find
            // ground down to 2*dropHeight below the starting height.
            if (Physics.Raycast(around + Vector3.up * dropHeight, Vector3.down,
                                 out var hit, dropHeight * 3f, groundMask, QueryTriggerInteraction.Ignore))
            {
                position = hit.point + Vector3.up * heightAboveGround;
                return true;
            }

            position = default;
            return false;
        }

        // ------------------------------------------------------------------

        private int PickTier()
        {
            float total = Mathf.Max(0f, smallWeight) + Mathf.Max(0f, mediumWeight) + Mathf.Max(0f, largeWeight);
            if (total <= 0f)
            {
                return (int)FoodTier.Small;
            }

            // With the default weights 6, 3 and 1, the total is 10. A roll below 6 (60%) is Small,
            // below 9 (30%) is Medium, and anything else is Large.
            float roll = Random.value * total;
            if (roll < smallWeight)
            {
                return (int)FoodTier.Small;
            }

            if (roll < smallWeight + mediumWeight)
            {
                return (int)FoodTier.Medium;
            }

            return (int)FoodTier.Large;
        }

        private bool TryFindSpawnPosition(out Vector3 position)
        {
            // A few attempts in case a spot lands on something unwalkable.
            for (int attempt = 0; attempt < 8; attempt++)
            {
                // The spawn point is uniform over a disc centred on this object. The ray starts
                // dropHeight above the spawner's own height.
                var offset = Random.insideUnitCircle * spawnRadius;
                var around = transform.position + new Vector3(offset.x, dropHeight, offset.y);

                if (Physics.Raycast(around, Vector3.down, out var hit, dropHeight * 3f, groundMask, QueryTriggerInteraction.Ignore))
                {
                    position = hit.point + Vector3.up * heightAboveGround;
                    return true;
                }
            }

            position = default;
            return false;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(1f, 0.8f, 0.2f, 0.4f);
            Gizmos.DrawWireSphere(transform.position, spawnRadius);
        }
    }
}
