using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// A pickup that hands a player a temporary power — see <see cref="PowerType"/>. Despawns on
    /// pickup.
    ///
    /// The hitbox stays on this object; a separate child visual takes the material, the bob and
    /// the spin, and the name floats in world space above it.
    /// </summary>
    public partial class PowerUpOrb : NetworkBehaviour
    {
        /// <summary>
        /// Fires on every peer when someone walks into an orb — where it was, and what was taken.
        /// </summary>
        public static event Action<Vector3, PowerType> Collected;

        public static readonly List<PowerUpOrb> All = new List<PowerUpOrb>();

        [Header("Pickup")]
        [SerializeField] private float pickupRadius = 1.2f;
        [SerializeField] private float verticalGrace = 1f;

        [Header("Look")]
        [Tooltip("Shell of the orb. Defaults to the first child, or this object.")]
        [SerializeField] private Transform visual;
        [SerializeField] private float shellOpacity = 0.35f;
        [SerializeField] private float glowIntensity = 3f;
        [SerializeField] private float bobAmplitude = 0.25f;
        [SerializeField] private float bobSpeed = 1.2f;
        [Tooltip("How far above the orb its name floats.")]
        [SerializeField] private float labelHeight = 1.1f;
        [SerializeField] private float labelFontSize = 3.2f;
        private const float labelVisibleDistance = 35f;

        [Networked] public byte PowerIndex { get; set; }

        public PowerType Power => (PowerType)PowerIndex;

        private Transform icon;
        private Vector3 baseVisualPosition;
        private float phase;

        private static Material labelMaterial;

        // One material per power, shared by every orb of that kind, so a screenful of them is
        // drawn in as few batches as there are kinds — not one draw per orb.
        private static readonly Dictionary<byte, Material> shellMaterials = new Dictionary<byte, Material>();

        private void Awake()
        {
            if (visual == null)
            {
                visual = transform.childCount > 0 ? transform.GetChild(0) : SplitOffVisual();
            }

            // The bob is applied around wherever the shell was authored.
            baseVisualPosition = visual != transform ? visual.localPosition : Vector3.zero;
            phase = UnityEngine.Random.value * Mathf.PI * 2f;
        }

        /// <summary>
        /// Moves an orb that was authored as a single mesh object into a child that can bob and
        /// spin without taking its collider with it.
        /// </summary>
        private Transform SplitOffVisual()
        {
            if (!TryGetComponent(out MeshFilter mesh) || !TryGetComponent(out MeshRenderer renderer))
            {
                return transform;
            }

            var visualObject = new GameObject("Orb Visual");
            visualObject.transform.SetParent(transform, false);
            visualObject.AddComponent<MeshFilter>().sharedMesh = mesh.sharedMesh;
            var copy = visualObject.AddComponent<MeshRenderer>();
            copy.sharedMaterials = renderer.sharedMaterials;
            copy.shadowCastingMode = renderer.shadowCastingMode;
            copy.receiveShadows = renderer.receiveShadows;

            // The original renderer stays on the object that owns the collider, only hidden.
            renderer.enabled = false;
            return visualObject.transform;
        }

        public override void Spawned()
        {
            if (!All.Contains(this)) All.Add(this);
            ApplyLook();
        }

        public override void Despawned(NetworkRunner runner, bool hasState) => All.Remove(this);

        private void ApplyLook()
        {
            var color = Powers.ColorOf(Power);

            Renderer rend = visual.TryGetComponent(out Renderer own) ? own : visual.GetComponentInChildren<Renderer>();
            if (rend != null)
            {
                rend.sharedMaterial = ShellMaterial(rend.sharedMaterial, color);
            }

            BuildIcon(color);
        }

        private void BuildIcon(Color color)
        {
            var iconObject = new GameObject("Label");
            icon = iconObject.transform;
            icon.SetParent(transform, false);
            icon.localPosition = Vector3.up * labelHeight;

            string label = Powers.ShortNameOf(Power);
            if (TMPro.TMP_Settings.instance != null && TMPro.TMP_Settings.defaultFontAsset != null)
            {
                // Plain white with a black outline rather than the power's own colour: the colour
                // is already the orb, and coloured text dissolves into the glow.
                var text = iconObject.AddComponent<TMPro.TextMeshPro>();
                text.text = label;
                text.alignment = TMPro.TextAlignmentOptions.Center;
                text.fontStyle = TMPro.FontStyles.Bold;
                text.color = Color.white;
                text.fontSize = labelFontSize;
                text.enableWordWrapping = false;
                text.overflowMode = TMPro.TextOverflowModes.Overflow;
                text.rectTransform.sizeDelta = new Vector2(8f, 2f);
                text.fontSharedMaterial = LabelMaterial(text.fontSharedMaterial);
            }
            else
            {
                // No TMP font asset in the project: fall back to the built-in text mesh.
                var text = iconObject.AddComponent<TextMesh>();
                text.text = label;
                text.fontSize = 72;
                text.characterSize = labelFontSize * 0.07f;
                text.anchor = TextAnchor.MiddleCenter;
                text.alignment = TextAlignment.Center;
                text.fontStyle = FontStyle.Bold;
                text.color = Color.white;
            }
        }

        private Material ShellMaterial(Material source, Color color)
        {
            if (shellMaterials.TryGetValue(PowerIndex, out var existing) && existing != null)
            {
                return existing;
            }

            var mat = new Material(source);
            mat.name = $"Orb {Power}";

            // Translucent at low opacity instead of opaque.
            Color shell = color;
            shell.a = shellOpacity;
            if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", shell);

            // The glow comes from the emission, at full colour times the intensity.
            if (mat.HasProperty("_EmissionColor"))
            {
                mat.EnableKeyword("_EMISSION");
                mat.SetColor("_EmissionColor", color * glowIntensity);
            }

            MakeTransparent(mat);
            shellMaterials[PowerIndex] = mat;
            return mat;
        }

        /// <summary>
        /// A shared black outline for every power's label, so the text stays readable against
        /// the glow. Shared rather than per-orb for the same reason as ShellMaterial.
        /// </summary>
        private static Material LabelMaterial(Material source)
        {
            if (labelMaterial != null) return labelMaterial;

            labelMaterial = new Material(source);
            labelMaterial.name = "Orb Label";

            labelMaterial.EnableKeyword(TMPro.ShaderUtilities.Keyword_Outline);
            labelMaterial.SetFloat(TMPro.ShaderUtilities.ID_OutlineWidth, 0.22f);
            labelMaterial.SetColor(TMPro.ShaderUtilities.ID_OutlineColor, new Color(0f, 0f, 0f, 1f));

            return labelMaterial;
        }

        private static void MakeTransparent(Material material)
        {
            // Drives the URP Lit shader's own Surface/Transparent path, where it has one.
            if (!material.HasProperty("_Surface")) return;

            material.SetFloat("_Surface", 1f);   // transparent
            material.SetFloat("_Blend", 0f);     // alpha blend
            material.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            material.SetFloat("_ZWrite", 0f);
            material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
            material.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
        }

        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority) return;

            Vector3 orbPosition = transform.position;
            var players = PlayerSize.All;

            for (int i = 0; i < players.Count; i++)
            {
                var player = players[i];
                if (player == null || player.IsEliminated || player.Object == null || !player.Object.IsValid)
                {
                    continue;
                }

                if (!IsWithinReach(player, orbPosition)) continue;

                if (player.TryGetComponent(out PlayerPowerups powerups))
                {
                    powerups.Apply(Power);
                }
                // Told to everyone *before* the despawn, while the orb still has its position
                // and power.
                RpcCollected(orbPosition, PowerIndex);
                Runner.Despawn(Object);
                return;
            }
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RpcCollected(Vector3 position, byte powerIndex)
        {
            Collected?.Invoke(position, (PowerType)powerIndex);
        }

        /// <summary>
        /// Whether a player is close enough to take the orb.
        ///
        /// Vertically the orb must lie within the player's capsule, plus a little grace at the
        /// top and bottom. Horizontally it is checked against the body's own radius plus the
        /// pickup radius, because the player isn't a point either.
        /// </summary>
        private bool IsWithinReach(PlayerSize player, Vector3 orbPosition)
        {
            var body = player.Controller;
            var feet = player.transform.position;

            if (body == null)
            {
                return Vector3.Distance(feet, orbPosition) <= pickupRadius + 1f;
            }

            Vector3 centre = feet + body.center;
            float halfHeight = body.height * 0.5f;
            float low = centre.y - halfHeight - verticalGrace;
            float high = centre.y + halfHeight + verticalGrace;

            if (orbPosition.y < low || orbPosition.y > high) return false;

            float dx = feet.x - orbPosition.x;
            float dz = feet.z - orbPosition.z;
            float horizontalDistance = Mathf.Sqrt(dx * dx + dz * dz);

            return horizontalDistance <= body.radius + pickupRadius;
        }

        /// <summary>
        /// Bob, spin and billboard. Render, not FixedUpdateNetwork, so the motion is smooth at
        /// whatever the local frame rate is instead of stepping at the tick rate.
        /// </summary>
        public override void Render()
        {
            if (visual != transform)
            {
                float offset = Mathf.Sin((Time.time * bobSpeed * Mathf.PI) + phase) * bobAmplitude;
                visual.localPosition = baseVisualPosition + (Vector3.up * offset);
                visual.Rotate(Vector3.up, 45f * Time.deltaTime, Space.Self);
            }

            if (icon == null) return;

            var cam = Camera.main;
            if (cam == null) return;

            bool visible = (cam.transform.position - transform.position).sqrMagnitude
                           < labelVisibleDistance * labelVisibleDistance;
            if (icon.gameObject.activeSelf != visible) icon.gameObject.SetActive(visible);
            if (!visible) return;

            // Facing the same way as the camera, rather than pointing at it.
            icon.forward = cam.transform.forward;
        }
    }
}
