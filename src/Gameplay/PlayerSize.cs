using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;
using DradeNor.Networking;
using DradeNor.Player;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Size is this game's health bar, but it runs the other way round.
    ///
    /// Food makes you bigger. Getting shot makes you smaller. And you die the moment you drop
    /// below the size you started at, because at that point there is no more "smaller" to go to.
    ///
    /// That keeps damage legible — you can see exactly how close you are to being popped —
    /// and eating is a gamble: you're big and slow and an easy target for as long as you keep it up.
    ///
    /// The collider grows with the model, and every peer rebuilds it from the replicated size,
    /// so the server and every client agree about it without anything extra to keep in sync.
    /// </summary>
    [RequireComponent(typeof(Player.NetworkPlayerController))]
    public partial class PlayerSize : NetworkBehaviour
    {
        [Header("Size range")]
        [Tooltip("Size with no food eaten. A hit taken at this size is fatal.")]
        [SerializeField] private float startSize = 1f;
        [Tooltip("Size when completely stuffed — the food cap.")]
        [SerializeField] private float maxSize = 3f;

        [Header("Effect of size")]
        [Tooltip("Speed multiplier when at max size. Below 1 means big players are slower.")]
        [SerializeField] private float speedAtMaxSize = 0.65f;
        [Tooltip("Speed multiplier with no food. Above 1 means empty players are quicker.")]
        [SerializeField] private float speedAtMinSize = 1.25f;
        [Tooltip("How much the camera pulls back and rises as you grow. 1 matches your size exactly, 0 leaves the camera where it is.")]
        [SerializeField, Range(0f, 1.5f)] private float cameraSizeInfluence = 1f;
        [Tooltip("Grow upward from the feet instead of from the middle, so big players don't sink through the floor.")]
        [SerializeField] private bool keepFeetOnGround = true;

        [Header("Death & respawn")]
        [Tooltip("Seconds before an eliminated player is put back in. 0 means elimination is final — which is what a last-one-standing match needs.")]
        [SerializeField] private float respawnDelay;

        [Header("Visuals")]
        [Tooltip("Model to scale. Defaults to the first child.")]
        [SerializeField] private Transform visual;
        [Tooltip("How quickly the model catches up to a size change.")]
        [SerializeField] private float visualSmoothing = 10f;

        /// <summary>
        /// While false, nothing can hurt or eliminate a player. Checked here, so no weapon
        /// has to remember to.
        /// </summary>
        public static bool CombatEnabled { get; set; } = true;

        public static PlayerSize Local { get; private set; }
        public CharacterController Controller => characterController;
        public static readonly List<PlayerSize> All = new List<PlayerSize>();

        [Networked] public float Size { get; private set; }
        [Networked] public NetworkBool IsEliminated { get; private set; }
        [Networked] public TickTimer RespawnTimer { get; private set; }

        /// <summary>Eliminations credited to this player this match.</summary>
        [Networked] public int Kills { get; private set; }

        /// <summary>Whoever last hit this player, held on the server.</summary>
        public PlayerSize LastAttacker { get; private set; }

        public bool IsFull => Size >= maxSize - 0.0001f;
        public float StartSize => startSize;
        public float MaxSize => maxSize;
        public float StoredFood => Mathf.Max(0f, Size - startSize);
        public float StoredFoodNormalized => maxSize > startSize
            ? Mathf.Clamp01(StoredFood / (maxSize - startSize))
            : 0f;

        /// <summary>Whether there is enough built-up food to spend on a shot without falling below start size.</summary>
        public bool CanSpend(float amount) => StoredFood >= amount;

        /// <summary>
        /// How far the model is lifted so its feet stay on the ground. Needed by anything that has
        /// to line up with where the player is *visually* rather than where the collider is.
        /// </summary>
        public float VisualYOffset { get; private set; }

        /// <summary>Multiplier applied to movement speed. Below 1 makes a player slower when they are large.</summary>
        public float SpeedMultiplier
        {
            get
            {
                float t = Mathf.InverseLerp(startSize, maxSize, Size <= 0f ? startSize : Size);
                return Mathf.Lerp(speedAtMinSize, speedAtMaxSize, t);
            }
        }

        public static event Action<PlayerSize> Eliminated;
        public static event Action<PlayerSize, float> Damaged;

        /// <summary>Fires on every client when the server shrinks someone, and carries what was actually removed — enough for a popping number above their head.</summary>
        public static event Action<PlayerSize, float> Hurt;

        private CharacterController characterController;
        private HitboxSizeSync hitboxSync;
        private ThirdPersonCamera playerCamera;
        private float baseHeight;
        private float baseRadius;
        private Vector3 baseCenter;
        private Vector3 baseVisualScale;
        private Vector3 baseVisualPosition;
        private float visualBottomOffset;
        private float displayedSize;

        // Last size the collider was built at, kept so we only rebuild and resync it when the
        // size actually changes.
        private float appliedColliderSize;

        private void Awake()
        {
            characterController = GetComponent<CharacterController>();
            TryGetComponent(out hitboxSync);
            if (characterController != null)
            {
                baseHeight = characterController.height;
                baseRadius = characterController.radius;
                baseCenter = characterController.center;
            }
            if (visual == null && transform.childCount > 0) visual = transform.GetChild(0);
            baseVisualScale = visual != null ? visual.localScale : Vector3.one;
            baseVisualPosition = visual != null ? visual.localPosition : Vector3.zero;

            // How far the model's underside sits below the model's origin.
            if (visual != null)
            {
                var renderer = visual.GetComponentInChildren<Renderer>();
                if (renderer != null)
                {
                    visualBottomOffset = renderer.bounds.min.y - visual.position.y;
                }
            }
        }

        public override void Spawned()
        {
            if (HasStateAuthority)
            {
                Size = startSize;
                IsEliminated = false;
            }

            displayedSize = Size <= 0f ? startSize : Size;
            ApplyCollider(displayedSize);
            ApplyVisual(displayedSize);

            if (!All.Contains(this)) All.Add(this);

            if (HasInputAuthority)
            {
                Local = this;
                playerCamera = FindAnyObjectByType<ThirdPersonCamera>();
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            All.Remove(this);
            if (Local == this) Local = null;
        }

        private void OnDestroy()
        {
            NetworkBehaviourUtils.InternalOnDestroy(this);

            // The object can be destroyed without Fusion despawning it (scene close, destroy
            // outside Fusion's lifecycle), so this is the last chance to stop the list handing
            // out a dead reference.
            All.Remove(this);
            if (Local == this) Local = null;
        }

        /// <summary>
        /// Live count by scanning rather than reading <see cref="All"/>'s length, so a destroyed
        /// entry that was never removed is not counted.
        /// </summary>
        public static int LiveCount
        {
            get
            {
                int n = 0;
                foreach (var p in All) if (p != null) n++;
                return n;
            }
        }

        /// <summary>Adds food, up to the cap. Returns false if already full, so food stays in the level.</summary>
        public bool Grow(float amount)
        {
            if (!HasStateAuthority || IsEliminated || IsFull) return false;
            Size = Mathf.Clamp(Size + amount, startSize, maxSize);
            return true;
        }

        /// <summary>
        /// Takes the price of a shot back out of the size, but only if the player can afford it.
        ///
        /// This never takes the player below start size, so spending food on a shot can't kill.
        /// </summary>
        public bool SpendForShot(float amount)
        {
            if (!HasStateAuthority || IsEliminated || !CanSpend(amount)) return false;
            Size = Mathf.Max(startSize, Size - amount);
            return true;
        }

        /// <summary>
        /// Shrinks this player by <paramref name="amount"/>. A hit that would take them below
        /// start size eliminates them and credits <paramref name="attacker"/> with the kill.
        /// Server only.
        /// </summary>
        public void Shrink(float amount, PlayerSize attacker = null)
        {
            if (!HasStateAuthority || IsEliminated || !CombatEnabled) return;

            if (attacker != null && attacker != this) LastAttacker = attacker;

            float next = Size - amount;

            // Falling *to* start size is survivable; only falling *below* it eliminates.
            if (next < startSize - 0.0001f)
            {
                Damaged?.Invoke(this, Size - startSize);
                RpcHurt(Size - startSize);
                Size = startSize;
                CreditKill(attacker);
                Eliminate();
                return;
            }

            float before = Size;
            Size = Mathf.Clamp(next, startSize, maxSize);

            float removed = before - Size;
            if (removed > 0f)
            {
                // Damaged only fires where the hit is resolved; the RPC carries it to every peer.
                Damaged?.Invoke(this, removed);
                RpcHurt(removed);
            }
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RpcHurt(float removed)
        {
            Hurt?.Invoke(this, removed);
        }

        /// <summary>Credits whoever did the shrinking with the kill, when the hit eliminated this player.</summary>
        private void CreditKill(PlayerSize attacker)
        {
            if (attacker == null || attacker == this || attacker.Object == null) return;
            attacker.Kills++;
        }

        /// <summary>
        /// Eliminates a player outright, resetting them to <see cref="startSize"/>. A respawn is
        /// armed if a respawn delay is set.
        /// </summary>
        public void Kill()
        {
            if (!HasStateAuthority || IsEliminated || !CombatEnabled) return;
            Size = startSize;
            Eliminate();
        }

        /// <summary>Puts this player back to a fresh start between matches, where the host runs the round.</summary>
        public void ResetForMatch()
        {
            if (!HasStateAuthority) return;
            Size = startSize;
            IsEliminated = false;
            Kills = 0;
        }

        private void Eliminate()
        {
            IsEliminated = true;
            RespawnTimer = respawnDelay > 0f ? TickTimer.CreateFromSeconds(Runner, respawnDelay) : default;
            Eliminated?.Invoke(this);
        }

        public void Respawn()
        {
            if (!HasStateAuthority) return;
            Size = startSize;
            IsEliminated = false;

            // Back at the player's own spawn point. The server does the teleport itself because
            // the network transform is server authoritative and would pull a client-only
            // teleport straight back.
            if (TryGetComponent(out NetworkCharacterController netCC))
            {
                SpawnPoint.GetSpawnPose(Object.InputAuthority.AsIndex, out var pos, out var rot);
                netCC.Teleport(pos, rot);
            }
        }

        public override void FixedUpdateNetwork()
        {
            // Every peer rebuilds the collider from the replicated size, so prediction and
            // the server always agree about how big this player is.
            ApplyCollider(Size <= 0f ? startSize : Size);

            if (HasStateAuthority && IsEliminated)
            {
                if (RespawnTimer.Expired(Runner)) Respawn();
            }
        }

        public override void Render()
        {
            if (visual != null && visual.gameObject.activeSelf == IsEliminated)
            {
                visual.gameObject.SetActive(!IsEliminated);
            }

            float target = Size <= 0f ? startSize : Size;
            displayedSize = Mathf.Lerp(displayedSize, target, 1f - Mathf.Exp(-visualSmoothing * Time.deltaTime));
            ApplyVisual(displayedSize);

            // The camera follows the smoothed size, not the raw networked one, so it doesn't
            // jump the instant someone eats.
            if (playerCamera == null && HasInputAuthority)
            {
                playerCamera = FindAnyObjectByType<ThirdPersonCamera>();
            }
            if (playerCamera != null)
            {
                playerCamera.FramingScale = 1f + (displayedSize - startSize) * cameraSizeInfluence;
            }
        }

        private void ApplyCollider(float size)
        {
            if (characterController == null) return;
            if (Mathf.Abs(size - appliedColliderSize) < 0.0005f) return;
            appliedColliderSize = size;

            float height = baseHeight * size;
            characterController.height = height;
            characterController.radius = baseRadius * size;

            if (keepFeetOnGround)
            {
                // Anchor the base at the feet (centre.y - half height) and grow upward.
                float feet = baseCenter.y - (baseHeight * 0.5f);
                characterController.center = new Vector3(
                    baseCenter.x * size,
                    feet + (height * 0.5f),
                    baseCenter.z * size);
            }
            else
            {
                characterController.center = baseCenter * size;
            }

            if (hitboxSync != null) hitboxSync.Apply();
        }

        private void ApplyVisual(float size)
        {
            if (visual == null) return;
            visual.localScale = baseVisualScale * size;

            // Lift the model by however much its underside drops as it grows, so the feet stay
            // planted. At size 1 this is exactly 0.
            VisualYOffset = keepFeetOnGround ? visualBottomOffset * (1f - size) : 0f;
            visual.localPosition = baseVisualPosition + (Vector3.up * VisualYOffset);
        }
    }
}
