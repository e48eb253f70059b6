using System;
using Fusion;
using UnityEngine;
using DradeNor.Networking;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Shooting. With a projectile prefab assigned the shot is a networked projectile;
    /// without one it falls back to an instant hitscan ray, so the game still works before
    /// the prefab exists.
    /// </summary>
    [RequireComponent(typeof(PlayerSize))]
    public class PlayerShooter : NetworkBehaviour
    {
        [Header("Projectile")]
        [Tooltip("Projectile prefab asset. Leave empty to use instant hitscan shots instead.")]
        [SerializeField] private NetworkObject projectilePrefab;
        [Tooltip("How far in front of the player the shot appears.")]
        [SerializeField] private float muzzleForward = 0.6f;

        [Header("Fire")]
        [Tooltip("Seconds between shots.")]
        [SerializeField] private float fireInterval = 0.18f;
        [SerializeField] private float range = 60f;
        [Tooltip("How much size a hit takes off the target.")]
        [SerializeField] private float damage = 0.1f;
        [Tooltip("Food spent per shot. You can only shoot with food you've eaten, and shooting never takes you below your starting size.")]
        [SerializeField] private float shotCost = 0.02f;

        [Header("Aim")]
        [Tooltip("Height the shot leaves from, scaled by player size.")]
        [SerializeField] private float eyeHeight = 1.4f;
        [Tooltip("Layers that block shots (walls, terrain).")]
        [SerializeField] private LayerMask obstacleMask = ~0;
        [Tooltip("Layers players are on. Only used if lag compensation is turned off in the Fusion config.")]
        [SerializeField] private LayerMask playerMask = ~0;
        [Tooltip("Delay before the next attempt when you're out of food.")]
        [SerializeField] private float dryFireInterval = 0.35f;

        [Header("Powers")]
        [Tooltip("Angle between shots for double and triple fire.")]
        [SerializeField] private float spreadAngle = 6f;
        [Tooltip("Damage of a single tapped laser bolt.")]
        [SerializeField] private float laserDamage = 0.18f;
        [Tooltip("Hold the trigger this long and the bolts become a continuous beam.")]
        [SerializeField] private float beamHoldTime = 0.25f;
        [Tooltip("Beam damage per second while held.")]
        [SerializeField] private float beamDamagePerSecond = 0.5f;
        [Tooltip("Energy the beam burns per second.")]
        [SerializeField] private float beamCostPerSecond = 0.12f;
        [SerializeField] private Color laserColor = new Color(1f, 0.15f, 0.2f);
        [Tooltip("Speed of a tapped laser bolt, relative to a normal shot.")]
        [SerializeField] private float laserBoltSpeedMultiplier = 2f;
        [Tooltip("Cannon damage per shot — a single heavy slug instead of a normal bullet.")]
        [SerializeField] private float cannonDamage = 0.32f;
        [Tooltip("Energy a cannon shot costs, as a multiple of a normal shot.")]
        [SerializeField] private float cannonCostMultiplier = 4f;
        [Tooltip("How much bigger a cannon slug looks and flies.")]
        [SerializeField] private float cannonScale = 2.2f;
        [Tooltip("Gap between the two barrels of a double cannon, so you see both slugs.")]
        [SerializeField] private float cannonBarrelSpacing = 0.55f;

        [Networked] private TickTimer FireCooldown { get; set; }
        [Networked] private NetworkButtons PreviousButtons { get; set; }

        /// <summary>Seconds the trigger has been held continuously, networked so the beam looks like one beam.</summary>
        [Networked, HideInInspector] public float HoldTime { get; set; }

        private PlayerSize size;
        private PlayerPowerups powerups;
        private BotBrain brain;

        /// <summary>
        /// Fired on the shooter's own machine for their own shots, for feedback.
        /// Arguments: muzzle position, end position, whether the shot connected.
        /// </summary>
        public static event Action<Vector3, Vector3, bool> ShotFired;

        /// <summary>Fired on the shooter's own machine when a shot is refused because
        /// the player can't afford it.</summary>
        public static event Action ShotDenied;

        /// <summary>
        /// Like ShotFired, but for the continuous laser beam: fired every tick while
        /// the beam is burning.
        /// </summary>
        public static event Action<Vector3, Vector3, bool> LaserBeam;

        /// <summary>
        /// Fired on the shooter's own machine with whichever weapon power is firing
        /// (PowerType.None for a plain shot).
        /// </summary>
        public static event Action<PowerType> WeaponFired;

        /// <summary>Food one shot costs — lets other systems reason about how many shots the current fuel is worth.</summary>
        public float ShotCost => shotCost;

        private void Awake()
        {
            size = GetComponent<PlayerSize>();

            // Both optional: without a power-up controller every shot is a plain one,
            // and only bots have a brain.
            TryGetComponent(out powerups);
            TryGetComponent(out brain);
        }

        // Without a power-up controller, shots are plain (PowerType.None).
        private PowerType ActiveWeapon => powerups != null ? powerups.Weapon : PowerType.None;

        public override void FixedUpdateNetwork()
        {
            if (!GetInput(out NetworkInputData input))
            {
                // Bots have no input struct — ask their brain what it wants to do this tick.
                if (brain == null || !brain.IsActive) return;
                input = brain.CurrentInput;
            }

            if (size.IsEliminated) return;

            bool firing = input.Buttons.IsSet(InputButton.Fire);
            bool justPressed = input.Buttons.WasPressed(PreviousButtons, InputButton.Fire);
            PreviousButtons = input.Buttons;

            if (ActiveWeapon == PowerType.Laser)
            {
                UpdateLaser(input, firing, justPressed);
                return;
            }

            HoldTime = 0f;

            if (!firing) return;
            if (!FireCooldown.ExpiredOrNotRunning(Runner)) return;

            // Shooting costs food; without enough, the shot is refused.
            if (shotCost > 0f && !size.CanSpend(shotCost))
            {
                // Tell the shooter, only on their own machine and only on forward ticks.
                if (Object.HasInputAuthority && Runner.IsForward) ShotDenied?.Invoke();

                // A shorter wait than the weapon's own cooldown: re-checking costs nothing,
                // so you can grab food and be back shooting almost immediately.
                FireCooldown = TickTimer.CreateFromSeconds(Runner, dryFireInterval);
                return;
            }

            FireCooldown = TickTimer.CreateFromSeconds(Runner, fireInterval);

            Shoot(input);
        }

        private void Shoot(NetworkInputData input)
        {
            Vector3 origin = transform.position + Vector3.up * (eyeHeight * Mathf.Max(0.1f, size.Size));

            // Muzzle origin stays pinned to the player; only the direction follows the aim
            // point — unless the aim point is too close or behind the player's facing, in which
            // case the player's own facing is used instead.
            Vector3 toAim = input.AimPoint - origin;
            Vector3 facing = Quaternion.Euler(input.Pitch, input.Yaw, 0f) * Vector3.forward;
            Vector3 direction = toAim.sqrMagnitude > 1f && Vector3.Dot(toAim.normalized, facing) > 0f
                ? toAim.normalized
                : facing;

            PowerType weapon = ActiveWeapon;

            if (projectilePrefab != null)
            {
                // A cannon is a single, heavy, expensive slug. Double Cannon is two of them
                // side by side.
                if (weapon == PowerType.Cannon || weapon == PowerType.DoubleCannon)
                {
                    int barrels = weapon == PowerType.DoubleCannon ? 2 : 1;
                    float cost = shotCost * cannonCostMultiplier * (barrels == 2 ? 1.6f : 1f);

                    if (!CanAfford(cost)) return;

                    Vector3 side = Vector3.Cross(Vector3.up, direction).normalized;

                    for (int b = 0; b < barrels; b++)
                    {
                        float offset = barrels == 1 ? 0f : (b - 0.5f) * 2f * cannonBarrelSpacing;
                        Vector3 dir = Quaternion.AngleAxis(
                            barrels == 1 ? 0f : (b - 0.5f) * 2f * spreadAngle, Vector3.up) * direction;

                        FireProjectile(origin + side * offset, dir, cannonDamage, b == 0,
                            Powers.ColorOf(weapon), 1f, cannonScale, cost);
                    }

                    return;
                }

                // Double/Triple shoot more bullets instead of costing more — the whole volley
                // costs the same as a single shot.
                int count = weapon switch
                {
                    PowerType.DoubleShot => 2,
                    PowerType.TripleShot => 3,
                    PowerType.QuadShot => 4,
                    _ => 1
                };

                // Real networked projectiles, visible to everyone.
                for (int i = 0; i < count; i++)
                {
                    Vector3 dir = Quaternion.AngleAxis(
                        count == 1 ? 0f : (i - (count - 1) * 0.5f) * spreadAngle, Vector3.up) * direction;

                    FireProjectile(origin, dir, 0f, i == 0, default, 1f, 1f, shotCost);
                }
                return;
            }

            // Fallback: instant hitscan ray — no projectile visual, just the crosshair
            // beam and hit feedback.
            bool hit = false;
            Vector3 end = origin + direction * range;

            if (TryHit(origin, direction, out GameObject hitObject, out Vector3 point))
            {
                end = point;

                PlayerSize target = hitObject.GetComponentInParent<PlayerSize>();
                if (target != null && target != size && !target.IsEliminated)
                {
                    hit = true;

                    // Only the authority changes sizes.
                    if (HasStateAuthority) target.Shrink(damage, size);
                }
            }

            // The shot's food cost is paid on the authority.
            if (HasStateAuthority && shotCost > 0f) size.SpendForShot(shotCost);

            // Feedback only on the shooter's own machine, on forward ticks.
            if (Object.HasInputAuthority && Runner.IsForward)
            {
                ShotFired?.Invoke(origin, end, hit);
                WeaponFired?.Invoke(ActiveWeapon);
            }
        }

        /// <summary>
        /// Fire one networked projectile. Only a call with chargeCost set pays the cost and
        /// raises the shot events, so a multi-shot volley is paid for once.
        /// </summary>
        private void FireProjectile(Vector3 origin, Vector3 direction, float damageOverride, bool chargeCost,
            Color tint, float speedMultiplier, float scale, float cost)
        {
            Vector3 spawnPoint = origin + direction * muzzleForward;

            if (HasStateAuthority && Runner.IsForward)
            {
                Runner.Spawn(projectilePrefab, spawnPoint, Quaternion.LookRotation(direction),
                    Object.InputAuthority,
                    (runner, spawned) =>
                    {
                        if (spawned.TryGetComponent(out Projectile projectile))
                        {
                            projectile.Initialize(direction, Object.InputAuthority, damageOverride);
                            projectile.Owner = size;
                            projectile.SetLook(tint, speedMultiplier, scale);
                        }
                    });
            }

            // Paid on the authority, once per volley.
            if (chargeCost && HasStateAuthority && cost > 0f) size.SpendForShot(cost);

            if (chargeCost && Object.HasInputAuthority && Runner.IsForward)
            {
                ShotFired?.Invoke(spawnPoint, spawnPoint + direction * 2f, false);
                WeaponFired?.Invoke(ActiveWeapon);
            }
        }

        /// <summary>
        /// Laser: tap for a bolt, hold for a beam that burns food per second.
        /// </summary>
        private void UpdateLaser(NetworkInputData input, bool firing, bool justPressed)
        {
            if (!firing)
            {
                HoldTime = 0f;
                return;
            }

            HoldTime += Runner.DeltaTime;

            Vector3 origin = MuzzleOrigin();
            Vector3 direction = AimDirection(input, origin);

            if (justPressed || HoldTime < beamHoldTime)
            {
                // A tap is a projectile — red, faster and with its own damage.
                if (!justPressed || !FireCooldown.ExpiredOrNotRunning(Runner)) return;
                if (!CanAfford(shotCost)) return;

                FireCooldown = TickTimer.CreateFromSeconds(Runner, fireInterval);
                FireProjectile(origin, direction, laserDamage, true, laserColor,
                    laserBoltSpeedMultiplier, 1f, shotCost);
                return;
            }

            // Held: a continuous beam, paid per second.
            float costThisTick = beamCostPerSecond * Runner.DeltaTime;
            if (!CanAfford(costThisTick)) return;

            bool hit = false;
            Vector3 end = origin + direction * range;

            if (TryHit(origin, direction, out GameObject hitObject, out Vector3 point))
            {
                end = point;

                PlayerSize target = hitObject.GetComponentInParent<PlayerSize>();
                if (target != null && target != size && !target.IsEliminated)
                {
                    hit = true;
                    if (HasStateAuthority) target.Shrink(beamDamagePerSecond * Runner.DeltaTime, size);
                }
            }

            if (HasStateAuthority) size.SpendForShot(costThisTick);

            if (Object.HasInputAuthority && Runner.IsForward)
                LaserBeam?.Invoke(origin, end, hit);
        }

        /// <summary>
        /// Check-and-warn: returns false (and tells the shooter) if they can't pay.
        /// </summary>
        private bool CanAfford(float cost)
        {
            if (cost <= 0f || size.CanSpend(cost)) return true;

            if (Object.HasInputAuthority && Runner.IsForward) ShotDenied?.Invoke();

            // A shorter wait than the weapon's own cooldown: re-checking costs nothing, so grabbing
            // food should get you shooting again almost immediately.
            FireCooldown = TickTimer.CreateFromSeconds(Runner, dryFireInterval);
            return false;
        }

        private Vector3 MuzzleOrigin()
        {
            return transform.position + Vector3.up * (eyeHeight * Mathf.Max(0.1f, size.Size));
        }

        private Vector3 AimDirection(NetworkInputData input, Vector3 origin)
        {
            // Follow the aim point, unless it is too close or behind the player's facing;
            // then use the player's own facing.
            Vector3 toAim = input.AimPoint - origin;
            Vector3 facing = Quaternion.Euler(input.Pitch, input.Yaw, 0f) * Vector3.forward;
            return toAim.sqrMagnitude > 1f && Vector3.Dot(toAim.normalized, facing) > 0f
                ? toAim.normalized
                : facing;
        }

        // Warned once per session rather than once per shot.
        private static bool warnedAboutLagCompensation;

        // Uses Fusion's lag-compensated raycast (rather than a plain Physics.Raycast) so the
        // shot is tested against where the shooter saw the target, not where it happens to be
        // right now. Requires Lag Compensation turned on in Fusion's network project config.
        // If it's off, HitboxManager is null and we fall back to a plain raycast —
        // playable, just not compensated.
        private bool TryHit(Vector3 origin, Vector3 direction, out GameObject hitObject, out Vector3 hitPoint)
        {
            HitboxManager hitboxes = Runner.LagCompensation;

            if (hitboxes != null)
            {
                hitboxes.Raycast(origin, direction, range, Object.InputAuthority, out LagCompensatedHit hit,
                    obstacleMask, HitOptions.IncludePhysX | HitOptions.IgnoreInputAuthority, QueryTriggerInteraction.UseGlobal);

                hitObject = hit.GameObject;
                hitPoint = hit.Point;
                return hitObject != null;
            }

            if (!warnedAboutLagCompensation)
            {
                warnedAboutLagCompensation = true;
                Debug.LogWarning("Lag compensation is disabled in the Fusion config, so shots use a plain raycast. Turn it on under Fusion > Network Project Config > Lag Compensation for fair hits.", this);
            }

            if (Physics.Raycast(origin, direction, out RaycastHit rayHit, range,
                    obstacleMask | playerMask, QueryTriggerInteraction.Ignore))
            {
                hitObject = rayHit.collider.gameObject;
                hitPoint = rayHit.point;
                return hitObject != gameObject;   // don't count hitting yourself
            }

            hitObject = null;
            hitPoint = default;
            return false;
        }
    }
}
