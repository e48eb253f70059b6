using Fusion;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Edible powerup. Walk into it and it gives you size.
    ///
    /// Food comes in tiers instead of one fixed size. Rarer tiers are worth
    /// more bullets and are bigger, more conspicuous, so they're satisfying to
    /// spot and worth fighting for.
    ///
    /// Each pickup is a networked object. The host checks which player
    /// reaches it first; that player grows and the object then despawns for
    /// everyone.
    /// </summary>
    public partial class FoodPickup : NetworkBehaviour
    {
        // -- Tiers --------------------------------------------------------

        [Serializable]
        public class TierSettings
        {
            public string name = "Small";

            [Tooltip("How many shots this food is worth.")]
            public int bullets = 1;

            [Tooltip("Model scale for this tier.")]
            public float visualScale = 0.7f;

            [Tooltip("How close you must get to eat it.")]
            public float pickupRadius = 0.8f;

            [ColorUsage(false, true)]
            public Color glowColor = new Color(0.4f, 1f, 0.5f);
        }

        [Header("Tiers")]
        [SerializeField] private TierSettings[] tiers = new TierSettings[]
        {
            new TierSettings { name = "Small",  bullets = 3,  visualScale = 0.6f, pickupRadius = 0.7f, glowColor = new Color(0.45f, 1.0f, 0.55f) },
            new TierSettings { name = "Medium", bullets = 6,  visualScale = 0.9f, pickupRadius = 0.9f, glowColor = new Color(0.40f, 0.75f, 1.0f) },
            new TierSettings { name = "Large",  bullets = 12, visualScale = 1.4f, pickupRadius = 1.2f, glowColor = new Color(1.00f, 0.55f, 0.95f) },
        };

        [Tooltip("Size gained per bullet. Keep this equal to PlayerShooter's Shot Cost.")]
        [SerializeField] private float sizePerBullet = 0.02f;

        // -- Pickup --------------------------------------------------------

        [Header("Pickup")]
        [Tooltip("Extra reach above and below the player's capsule.")]
        [SerializeField] private float verticalGrace = 0.6f;

        [Tooltip("How fast food flies toward a player carrying a magnet.")]
        [SerializeField] private float magnetPullSpeed = 12f;

        // -- Visuals --------------------------------------------------------

        [Header("Visuals")]
        [Tooltip("Model to scale, colour, spin and bob. Defaults to the first child, or this object itself when the mesh sits on the root.")]
        [SerializeField] private Transform visual;
        [SerializeField] private float spinSpeed = 90f;
        [SerializeField] private float bobAmplitude = 0.15f;
        [SerializeField] private float bobFrequency = 0.8f;

        [Tooltip("Brightness of the glow. Needs Bloom on your Global Volume to really shine.")]
        [SerializeField] private float glowIntensity = 2.5f;

        [Tooltip("How see-through the food is. 1 is solid.")]
        [SerializeField, Range(0.1f, 1f)] private float opacity = 0.6f;

        [Header("Bounce")]
        [Tooltip("How much it squashes and stretches. 0 turns the bounce off.")]
        [SerializeField, Range(0f, 0.5f)] private float bounceAmount = 0.15f;
        [SerializeField] private float bounceSpeed = 2.2f;

        // Tier drives the visual, so that a late joiner — who is sent every
        // piece of food that already exists but misses the Spawned() of ones
        // that vanished earlier — still gets a mesh that matches its bullets.
        [Networked]
        public int TierIndex { get; set; }

        /// <summary>
        /// Every live piece of food.
        /// </summary>
        public static readonly List<FoodPickup> All = new List<FoodPickup>();
        public static event Action<Vector3, int> Eaten;
        private Vector3 baseVisualPosition;
        private Vector3 baseVisualScale;
        private float phase;

        public TierSettings Tier => tiers != null && tiers.Length > 0
            ? tiers[Mathf.Clamp(TierIndex, 0, tiers.Length - 1)]
            : null;

        public float Nutrition => Tier == null ? 0f : Tier.bullets * sizePerBullet;

        private void Awake()
        {
            if (visual == null)
            {
                visual = transform.childCount > 0 ? transform.GetChild(0) : SplitOffVisual();
            }

            baseVisualPosition = visual.localPosition;
            baseVisualScale = visual.localScale;
            phase = UnityEngine.Random.value * Mathf.PI * 2f;
        }

        /// <summary>
        /// For a pickup whose mesh sits directly on the root: move it onto a
        /// child, so the tier scale, spin and bob apply to the model rather
        /// than to the networked object itself.
        /// </summary>
        private Transform SplitOffVisual()
        {
            if (!TryGetComponent<MeshFilter>(out var filter)
                || !TryGetComponent<MeshRenderer>(out var source))
            {
                return transform;
            }

            var child = new GameObject("Food Visual");
            child.transform.SetParent(transform, false);

            child.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;

            var childRenderer = child.AddComponent<MeshRenderer>();
            childRenderer.sharedMaterials = source.sharedMaterials;
            childRenderer.shadowCastingMode = source.shadowCastingMode;
            childRenderer.receiveShadows = source.receiveShadows;

            source.enabled = false;

            return child.transform;
        }

        public override void Spawned()
        {
            if (!All.Contains(this))
            {
                All.Add(this);
            }

            ApplyTierVisuals();
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            All.Remove(this);
        }

        private void ApplyTierVisuals()
        {
            var tier = Tier;
            if (tier == null || visual == null)
            {
                return;
            }

            visual.localScale = baseVisualScale * tier.visualScale;

            // Find the renderer on the visual itself, not GetComponentInChildren
            // on this object — that could grab a second, unrelated renderer and
            // leave the colour applied to the wrong one.
            var r = visual.TryGetComponent(out Renderer own) ? own : visual.GetComponentInChildren<Renderer>();
            if (r == null)
            {
                Debug.LogWarning("FoodPickup: no Renderer found, so food can't be tinted.", this);
                return;
            }

            r.sharedMaterial = TierMaterial(r.sharedMaterial, tier);
        }

        // One instance per tier, shared by every piece of food of that tier.
        private static readonly Dictionary<string, Material> tierMaterials = new Dictionary<string, Material>();

        /// <summary>
        /// Tints the base colour, turns emission on and makes the material
        /// transparent. The result is cached per tier, so every pickup of a
        /// tier shares one material.
        /// </summary>
        private Material TierMaterial(Material source, TierSettings tier)
        {
            if (tierMaterials.TryGetValue(tier.name, out var cached) && cached != null)
            {
                return cached;
            }

            var material = new Material(source) { name = "Food " + tier.name };

            // Low alpha on purpose: a well-lit opaque sphere reads as a plain
            // grey ball, which is why the colour didn't show.
            var tint = tier.glowColor;
            tint.a = opacity;

            if (material.HasProperty("_BaseColor"))
            {
                material.SetColor("_BaseColor", tint);
            }
            else if (material.HasProperty("_Color"))
            {
                material.SetColor("_Color", tint);
            }

            if (material.HasProperty("_EmissionColor"))
            {
                material.EnableKeyword("_EMISSION");
                material.SetColor("_EmissionColor", tier.glowColor * glowIntensity);
            }

            MakeTransparent(material);

            tierMaterials[tier.name] = material;
            return material;
        }

        /// <summary>
        /// URP's Lit shader keeps a hidden "_Surface" float: 0 is opaque,
        /// 1 is transparent. An opaque surface ignores the alpha channel, so
        /// it is "_Surface", not the blend mode, that decides transparency.
        /// </summary>
        private static void MakeTransparent(Material material)
        {
            if (!material.HasProperty("_Surface"))
            {
                return;
            }

            material.SetFloat("_Surface", 1f);    // Transparent
            material.SetFloat("_Blend", 0f);      // Alpha
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetFloat("_ZWrite", 0f);

            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.DisableKeyword("_ALPHATEST_ON");

            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }

        // -- Eating --------------------------------------------------------

        /// <summary>
        /// The host decides who ate what. Running the check everywhere at once
        /// would double-apply when two players reach the pickup in the same
        /// tick — only one can own the Despawn.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority)
            {
                return;
            }

            var tier = Tier;
            if (tier == null)
            {
                return;
            }

            PullTowardMagnet();

            var position = transform.position;

            foreach (var player in PlayerSize.All)
            {
                if (player == null || player.IsEliminated)
                {
                    continue;
                }

                if (player.Object == null || !player.Object.IsValid)
                {
                    continue;
                }

                if (!IsWithinReach(player, position, tier.pickupRadius))
                {
                    continue;
                }

                // A player who can't grow leaves the food where it is for
                // the next one to reach it.
                if (player.Grow(Nutrition))
                {
                    RpcEaten(position, TierIndex);
                    Runner.Despawn(Object);
                    return;
                }
            }
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RpcEaten(Vector3 position, int tier)
        {
            Eaten?.Invoke(position, tier);
        }

        /// <summary>
        /// Checks against the player's capsule rather than a single point: the
        /// food must sit within the capsule's height (plus grace), and
        /// horizontally within the capsule radius plus the pickup radius.
        /// </summary>
        private bool IsWithinReach(PlayerSize eater, Vector3 foodPosition, float pickupRadius)
        {
            var eaterTransform = eater.transform;
            var controller = eater.Controller;

            if (controller == null)
            {
                return Vector3.Distance(eaterTransform.position, foodPosition)
                    <= pickupRadius + 1f;
            }

            var center = eaterTransform.position + controller.center;
            var halfHeight = controller.height * 0.5f;

            if (foodPosition.y < center.y - halfHeight - verticalGrace ||
                foodPosition.y > center.y + halfHeight + verticalGrace)
            {
                return false;
            }

            var flat = Vector2.Distance(
                new Vector2(eaterTransform.position.x, eaterTransform.position.z),
                new Vector2(foodPosition.x, foodPosition.z));

            return flat <= controller.radius + pickupRadius;
        }

        public override void Render()
        {
            if (visual == null)
            {
                return;
            }

            visual.Rotate(Vector3.up, spinSpeed * Time.deltaTime, Space.World);
            ApplyBounce();

            if (visual == transform)
            {
                return;
            }

            float bob = Mathf.Sin(Time.time * bobFrequency * Mathf.PI * 2f + phase) * bobAmplitude;
            visual.localPosition = baseVisualPosition + Vector3.up * bob;
        }

        /// <summary>
        /// Squashes and stretches the model around its tier's rest scale.
        /// </summary>
        private void ApplyBounce()
        {
            var tier = Tier;

            if (tier == null || bounceAmount <= 0f)
            {
                return;
            }

            float wave = Mathf.Sin(Time.time * bounceSpeed * Mathf.PI + phase);
            float stretch = 1f + wave * bounceAmount;

            var rest = baseVisualScale * tier.visualScale;

            visual.localScale = new Vector3(
                rest.x / stretch,
                rest.y * stretch,
                rest.z / stretch);
        }

        // ------------------------------------------------------------------
        // Magnet — shared from PlayerPowerups
        // ------------------------------------------------------------------

        /// <summary>
        /// Drifts toward the nearest player whose magnet reaches it, using the
        /// runner's fixed tick delta.
        /// </summary>
        private void PullTowardMagnet()
        {
            PlayerSize puller = null;
            float nearest = float.MaxValue;

            foreach (var player in PlayerSize.All)
            {
                if (player == null || player.IsEliminated)
                {
                    continue;
                }

                if (!player.TryGetComponent<PlayerPowerups>(out var powerups) || powerups.MagnetRange <= 0f)
                {
                    continue;
                }

                float distance = Vector3.Distance(player.transform.position, transform.position);
                if (distance > powerups.MagnetRange || distance >= nearest)
                {
                    continue;
                }

                puller = player;
                nearest = distance;
            }

            if (puller == null)
            {
                return;
            }

            var target = puller.transform.position + Vector3.up * 0.8f;

            transform.position = Vector3.MoveTowards(
                transform.position,
                target,
                magnetPullSpeed * Runner.DeltaTime);
        }

        // ------------------------------------------------------------------
        // Gizmos
        // ------------------------------------------------------------------

        private void OnDrawGizmosSelected()
        {
            var tier = Tier;
            Gizmos.color = tier != null ? tier.glowColor : Color.yellow;
            Gizmos.DrawWireSphere(transform.position, tier != null ? tier.pickupRadius : 0.8f);
        }
    }
}
