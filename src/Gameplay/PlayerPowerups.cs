using System;
using Fusion;
using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// The powers currently held by a player: one per category (weapon, movement, utility,
    /// mobility), each with its own timer. Picking one up replaces whatever that category held,
    /// and picking up the same power again extends its time instead.
    /// </summary>
    [RequireComponent(typeof(PlayerSize))]
    public partial class PlayerPowerups : NetworkBehaviour
    {
        [Header("Effects")]
        [Tooltip("Speed multipliers for Speed, Speed 2X and Speed 3X.")]
        [SerializeField] private float speedMultiplier = 1.6f;
        [SerializeField] private float speedMultiplier2 = 2.05f;
        [SerializeField] private float speedMultiplier3 = 2.6f;

        [Header("Mobility")]
        [Tooltip("Jump strength multiplier while Spring is active.")]
        [SerializeField] private float springJumpMultiplier = 1.9f;
        [Tooltip("How fast Zero-G lifts you off the ground.")]
        [SerializeField] private float zeroGRiseSpeed = 4f;
        [Tooltip("How high above the ground Zero-G settles you.")]
        [SerializeField] private float zeroGHoverHeight = 9f;

        [Tooltip("While Magnet is active, food within this distance flies to you. Power orbs are not affected.")]
        [SerializeField] private float magnetRange = 14f;

        [Tooltip("Energy restored instantly by a Heal orb, in bullets.")]
        [SerializeField] private int healBullets = 30;
        [Tooltip("Size per bullet — keep equal to the shooter's Shot Cost.")]
        [SerializeField] private float sizePerBullet = 0.02f;

        // One slot per category. PowerType.None (0) on the slot means the category is empty.
        [Networked, HideInInspector] public byte WeaponSlot { get; set; }
        [Networked, HideInInspector] public TickTimer WeaponTimer { get; set; }

        [Networked, HideInInspector] public byte MovementSlot { get; set; }
        [Networked, HideInInspector] public TickTimer MovementTimer { get; set; }

        [Networked, HideInInspector] public byte UtilitySlot { get; set; }
        [Networked, HideInInspector] public TickTimer UtilityTimer { get; set; }

        [Networked, HideInInspector] public byte MobilitySlot { get; set; }
        [Networked, HideInInspector] public TickTimer MobilityTimer { get; set; }

        private PlayerSize size;

        /// <summary>
        /// Raised when a power is picked up, with its seconds remaining.
        /// </summary>
        public static event Action<PowerType, float> Picked;

        public PowerType Weapon => (PowerType)WeaponSlot;
        public PowerType Movement => (PowerType)MovementSlot;
        public PowerType Utility => (PowerType)UtilitySlot;
        public PowerType Mobility => (PowerType)MobilitySlot;

        public float SpeedMultiplier => Movement switch
        {
            PowerType.SpeedUp => speedMultiplier,
            PowerType.SpeedUp2 => speedMultiplier2,
            PowerType.SpeedUp3 => speedMultiplier3,
            _ => 1f
        };

        public float JumpMultiplier => Mobility == PowerType.Spring ? springJumpMultiplier : 1f;
        public bool IsFlying => Mobility == PowerType.ZeroG;
        public float FlyRiseSpeed => zeroGRiseSpeed;
        public float FlyHoverHeight => zeroGHoverHeight;
        public float MagnetRange => Utility == PowerType.Magnet ? magnetRange : 0f;

        private void Awake()
        {
            size = GetComponent<PlayerSize>();
        }

        public bool IsActive(PowerType type) =>
            type != PowerType.None && (Weapon == type || Movement == type || Utility == type || Mobility == type);

        /// <summary>Seconds left on the given power, or 0. Any machine can ask — timers are networked.</summary>
        public float Remaining(PowerType type)
        {
            if (type == PowerType.None || Runner == null) return 0f;

            if (Weapon == type) return WeaponTimer.RemainingTime(Runner) ?? 0f;
            if (Movement == type) return MovementTimer.RemainingTime(Runner) ?? 0f;
            if (Utility == type) return UtilityTimer.RemainingTime(Runner) ?? 0f;
            if (Mobility == type) return MobilityTimer.RemainingTime(Runner) ?? 0f;
            return 0f;
        }

        /// <summary>
        /// Slam a power into its category, displacing whatever was there. If the same power is
        /// already held, its remaining time is added on top of the new one.
        /// </summary>
        public void Apply(PowerType type)
        {
            if (!HasStateAuthority || type == PowerType.None || size.IsEliminated) return;

            if (type == PowerType.Heal)
            {
                size.Grow(healBullets * sizePerBullet);
                RpcPicked(type, 0f);
                return;
            }

            float duration = Powers.Duration, remaining = 0f;

            switch (Powers.CategoryOf(type))
            {
                case PowerCategory.Weapon:
                    // Re-picking the power you already hold stacks the time, same as anything else.
                    if (Weapon == type) remaining += WeaponTimer.RemainingTime(Runner) ?? 0f;
                    WeaponSlot = (byte)type;
                    WeaponTimer = TickTimer.CreateFromSeconds(Runner, duration + remaining);
                    break;

                case PowerCategory.Movement:
                    if (Movement == type) remaining += MovementTimer.RemainingTime(Runner) ?? 0f;
                    MovementSlot = (byte)type;
                    MovementTimer = TickTimer.CreateFromSeconds(Runner, duration + remaining);
                    break;

                case PowerCategory.Utility:
                    if (Utility == type) remaining += UtilityTimer.RemainingTime(Runner) ?? 0f;
                    UtilitySlot = (byte)type;
                    UtilityTimer = TickTimer.CreateFromSeconds(Runner, duration + remaining);
                    break;

                case PowerCategory.Mobility:
                    if (Mobility == type) remaining += MobilityTimer.RemainingTime(Runner) ?? 0f;
                    MobilitySlot = (byte)type;
                    MobilityTimer = TickTimer.CreateFromSeconds(Runner, duration + remaining);
                    break;
            }

            RpcPicked(type, duration + remaining);
        }

        public override void FixedUpdateNetwork()
        {
            // Timers run down on the authority only; the cleared values replicate to everyone.
            if (!HasStateAuthority) return;

            if (WeaponSlot != 0 && WeaponTimer.Expired(Runner)) WeaponSlot = 0;
            if (MovementSlot != 0 && MovementTimer.Expired(Runner)) MovementSlot = 0;
            if (UtilitySlot != 0 && UtilityTimer.Expired(Runner)) UtilitySlot = 0;
            if (MobilitySlot != 0 && MobilityTimer.Expired(Runner)) MobilitySlot = 0;

            // An eliminated player loses all its powers.
            if (size.IsEliminated) { WeaponSlot = 0; MovementSlot = 0; UtilitySlot = 0; MobilitySlot = 0; }
        }

        private void RpcPicked(PowerType type, float secondsRemaining)
        {
            RpcPickedInternal((byte)type, secondsRemaining);
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.InputAuthority)]
        private void RpcPickedInternal(byte type, float secondsRemaining)
        {
            Picked?.Invoke((PowerType)type, secondsRemaining);
        }
    }
}
