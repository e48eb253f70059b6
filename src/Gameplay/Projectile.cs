using System;
using Fusion;
using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// A moving shot. Fired from a gun.
    /// Networked so every client sees it, but hits are only checked by the state authority.
    /// </summary>
    [RequireComponent(typeof(NetworkObject))]
    public partial class Projectile : NetworkBehaviour
    {
        [Header("Flight")]
        [SerializeField] private float speed = 55f;
        [Tooltip("Seconds before the shot gives up and disappears.")]
        [SerializeField] private float lifetime = 2.5f;
        [Tooltip("Fatness of the shot for hit tests. Bigger is more forgiving.")]
        [SerializeField] private float hitRadius = 0.15f;

        [Header("Damage")]
        [Tooltip("Food taken off whoever it hits. A player with no food dies.")]
        [SerializeField] private float damage = 0.1f;

        [Header("Collision")]
        [SerializeField] private LayerMask obstacleMask = ~0;
        [SerializeField] private LayerMask playerMask = ~0;

        [Header("Look")]
        [Tooltip("Force the bullet and trail to a bright unlit yellow. A Lit material renders " +
                 "trails black and leaves the bullet at the mercy of scene lighting.")]
        [SerializeField] private bool overrideTrailLook = true;
        [Tooltip("The bullet itself — unlit, so it stays this colour in any light.")]
        [SerializeField] private Color coreColor = new Color(1f, 0.9f, 0.15f);
        [SerializeField] private Color trailStartColor = new Color(1f, 0.95f, 0.35f);
        [SerializeField] private Color trailEndColor = new Color(1f, 0.6f, 0.05f);

        // One unlit material per colour, shared by every bullet of that colour.
        private static readonly System.Collections.Generic.Dictionary<Color, Material> coreMaterials =
            new System.Collections.Generic.Dictionary<Color, Material>();

        [Networked] private Vector3 Direction { get; set; }
        [Networked] private PlayerRef Shooter { get; set; }
        [Networked] private TickTimer Life { get; set; }

        /// <summary>Damage for this shot. Zero means "use the prefab's own".</summary>
        [Networked] private float DamageOverride { get; set; }

        // RGB of the weapon's colour. Zero (black) means "use the default look".
        [Networked] private Vector3 Tint { get; set; }
        [Networked] private float SpeedMultiplier { get; set; }
        [Networked] private float ScaleMultiplier { get; set; }

        private float CurrentDamage => DamageOverride > 0f ? DamageOverride : damage;

        /// <summary>Give this shot its weapon's look. Call before it has spawned remotely.</summary>
        public void SetLook(Color tint, float speedMultiplier, float scale)
        {
            Tint = new Vector3(tint.r, tint.g, tint.b);
            SpeedMultiplier = speedMultiplier;
            ScaleMultiplier = scale;
        }

        /// <summary>Who fired this shot: never hurt by it, and credited with its eliminations.</summary>
        public PlayerSize Owner { get; set; }

        public void Initialize(Vector3 direction, PlayerRef shooter, float damageOverride = 0f)
        {
            Direction = direction.normalized;
            Shooter = shooter;
            DamageOverride = damageOverride;
        }

        public static event Action<Vector3, bool> Impact;

        /// <summary>
        /// Gives the bullet an unlit material in its colour, and tints the trail to match
        /// when the weapon has a colour of its own.
        /// </summary>
        private void ApplyCoreLook()
        {
            var core = GetComponentInChildren<MeshRenderer>();
            if (core == null) return;

            Color color = Tint == Vector3.zero ? coreColor : new Color(Tint.x, Tint.y, Tint.z);

            // Build an unlit material rather than tinting the prefab's shared one in place —
            // mutating that would recolour every shot still in flight.
            if (!coreMaterials.TryGetValue(color, out Material mat) || mat == null)
            {
                Shader sh = Shader.Find("Universal Render Pipeline/Unlit") ?? Shader.Find("Unlit/Color");
                if (sh == null) return;

                mat = new Material(sh) { name = $"ProjectileCore {color}" };
                if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", color);
                if (mat.HasProperty("_Color")) mat.SetColor("_Color", color);
                coreMaterials[color] = mat;
            }
            core.sharedMaterial = mat;

            var trail = GetComponentInChildren<TrailRenderer>();
            if (trail != null && Tint != Vector3.zero)
            {
                var gradient = new Gradient();
                gradient.SetKeys(
                    new[] { new GradientColorKey(color, 0f), new GradientColorKey(color * 0.6f, 1f) },
                    new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
                trail.colorGradient = gradient;
            }
        }

        // One unlit material shared by every trail on screen.
        private static Material unlitTrailMaterial;

        private void ApplyTrailLook()
        {
            var trail = GetComponentInChildren<TrailRenderer>();
            if (trail == null) return;

            if (unlitTrailMaterial == null)
            {
                // Fall back to URP's unlit particle shader when "Sprites/Default" isn't there.
                Shader sh = Shader.Find("Sprites/Default")
                         ?? Shader.Find("Universal Render Pipeline/Particles/Unlit");
                if (sh != null)
                {
                    unlitTrailMaterial = new Material(sh) { name = "ProjectileTrail (runtime)" };
                }
            }
            if (unlitTrailMaterial != null) trail.sharedMaterial = unlitTrailMaterial;

            var gradient = new Gradient();
            gradient.SetKeys(
                new[] { new GradientColorKey(trailStartColor, 0f), new GradientColorKey(trailEndColor, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            trail.colorGradient = gradient;
        }

        public override void Spawned()
        {
            if (Direction.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.LookRotation(Direction, Vector3.up);
            }

            if (overrideTrailLook)
            {
                ApplyTrailLook();
                ApplyCoreLook();
            }

            if (ScaleMultiplier > 0f && !Mathf.Approximately(ScaleMultiplier, 1f))
            {
                transform.localScale *= ScaleMultiplier;
            }

            if (HasStateAuthority)
            {
                Life = TickTimer.CreateFromSeconds(Runner, lifetime);
            }
        }

        /// <summary>
        /// The prefab's speed scaled by the weapon's multiplier; zero or less means unscaled.
        /// </summary>
        private float CurrentSpeed => speed * (SpeedMultiplier <= 0f ? 1f : SpeedMultiplier);

        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority) return;

            if (Life.Expired(Runner))
            {
                Runner.Despawn(Object);
                return;
            }

            float step = CurrentSpeed * Runner.DeltaTime;
            Vector3 origin = transform.position;

            if (TryHit(origin, step, out Vector3 hitPoint, out bool hitPlayer))
            {
                // Sent before the despawn below. Despawned objects can't carry RPCs.
                RpcImpact(hitPoint, hitPlayer);
                Runner.Despawn(Object);
                return;
            }

            transform.position = origin + Direction * step;
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RpcImpact(Vector3 point, bool hitPlayer)
        {
            Impact?.Invoke(point, hitPlayer);
        }

        private bool TryHit(Vector3 from, float step, out Vector3 point, out bool hitPlayer)
        {
            point = default;
            hitPlayer = false;

            LayerMask mask = obstacleMask | playerMask;
            if (!Physics.SphereCast(from, hitRadius, Direction, out RaycastHit hit, step, mask,
                    QueryTriggerInteraction.Ignore))
            {
                return false;
            }

            var size = hit.collider.GetComponentInParent<PlayerSize>();
            if (size != null)
            {
                // The shooter's own body where it was handed over: bots all share PlayerRef.None.
                var hitObject = size.Object;
                if (Owner != null ? size == Owner : hitObject != null && hitObject.InputAuthority == Shooter)
                {
                    return false; // Don't shrink yourself
                }
                if (size.IsEliminated) return false;

                size.Shrink(CurrentDamage, Owner);
                hitPlayer = true;
            }

            point = hit.point;
            return true;
        }
    }
}
