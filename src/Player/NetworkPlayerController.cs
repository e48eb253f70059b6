using Fusion;
using UnityEngine;
using DradeNor.Gameplay;
using DradeNor.Networking;

namespace DradeNor.Player
{
    /// <summary>
    /// Networked movement for a player.
    ///
    /// What makes this feel right online:
    /// - Movement is computed from <see cref="NetworkInputData"/> inside
    ///   <see cref="FixedUpdateNetwork"/>, so the same code runs on the
    ///   owning client and on the server.
    /// - A bot supplies its own input and moves by exactly the same code.
    /// - A player who produces no input this tick reuses their last one for a
    ///   few ticks rather than stopping.
    /// </summary>
    [RequireComponent(typeof(NetworkCharacterController))]
    public class NetworkPlayerController : NetworkBehaviour
    {
        public enum FacingMode
        {
            MoveDirection,
            Camera,
            CameraWhenFiring,
        }

        [Header("Local player")]
        [Tooltip("Camera to follow this player. Found automatically if left empty.")]
        [SerializeField] private ThirdPersonCamera playerCamera;

        [Header("Speed")]
        [SerializeField] private float walkSpeed = 7f;

        [SerializeField] private float sprintSpeed = 12f;

        [Header("Ground control")]
        [Tooltip("How fast speed is gained. Higher feels snappier.")]
        [SerializeField] private float groundAcceleration = 60f;

        [Tooltip("How fast speed is shed when you let go. Higher stops sooner.")]
        [SerializeField] private float groundDeceleration = 45f;

        [Header("Air control")]
        [SerializeField] private float airAcceleration = 25f;

        [SerializeField] private float airDeceleration = 6f;

        [Header("Jump & gravity")]
        [SerializeField] private float jumpImpulse = 9f;

        [SerializeField] private float gravity = -28f;

        [Tooltip("Extra gravity while falling, so jumps feel weighty instead of floaty.")]
        [SerializeField] private float fallGravityMultiplier = 1.5f;

        [Tooltip("Jump still allowed this long after leaving the ground.")]
        [SerializeField] private float coyoteTime = 0.12f;

        [Tooltip("Downward force keeping the controller on slopes.")]
        [SerializeField] private float groundedStickForce = -3f;

        [Tooltip("Fastest you can fall. Also what makes the drop into a match readable rather than a plummet.")]
        [SerializeField] private float terminalFallSpeed = 26f;

        [Tooltip("Air control multiplier while falling fast, so you can steer your landing.")]
        [SerializeField] private float skydiveControl = 1.8f;

        [Header("Zero-G")]
        [Tooltip("Layers Zero-G measures its hover height against.")]
        [SerializeField] private LayerMask flightGroundMask = ~0;

        [Tooltip("Ceiling for Zero-G, in metres above the ground. Without one, holding jump climbs for ever and players leave the map.")]
        [SerializeField] private float zeroGMaxHeight = 20f;

        [Tooltip("How fast Zero-G climbs, against its drift speed. Below 1 makes rising feel like floating up rather than being fired upward.")]
        [SerializeField] private float zeroGClimbRate = 0.7f;

        [Header("Rotation")]
        [SerializeField] private FacingMode facingMode = FacingMode.Camera;

        [Tooltip("Turn rate while running, in degrees per second.")]
        [SerializeField] private float turnSpeed = 600f;

        [Tooltip("Turn rate while aiming or shooting, in degrees per second.")]
        [SerializeField] private float aimTurnSpeed = 1200f;

        [Tooltip("Turning slows you slightly, so hard direction changes have weight. 0 disables.")]
        [Range(0f, 1f)]
        [SerializeField] private float turnSpeedPenalty = 0.35f;

        [Tooltip("How many ticks a player keeps moving on their last input when a packet goes missing. About a third of a second at 60Hz.")]
        [SerializeField] private int maxRepeatedInputTicks = 20;

        [Networked]
        private float SpeedMultiplier { get; set; }

        [Networked]
        private NetworkButtons PreviousButtons { get; set; }

        [Networked]
        private float FacingYaw { get; set; }

        [Networked]
        private float CoyoteTimer { get; set; }

        private NetworkInputData lastInput;
        private int missedInputTicks;
        private NetworkCharacterController cc;
        private CharacterController unityController;
        private PlayerSize playerSize;
        private PlayerPowerups playerPowerups;
        private BotBrain brain;

        public bool IsGrounded => cc != null && cc.Grounded;

        public Vector3 Velocity => cc != null ? cc.Velocity : Vector3.zero;

        private void Awake()
        {
            cc = GetComponent<NetworkCharacterController>();
            unityController = GetComponent<CharacterController>();
            TryGetComponent(out playerSize);
            TryGetComponent(out playerPowerups);
            TryGetComponent(out brain);
        }

        public override void Spawned()
        {
            if (HasStateAuthority)
            {
                // Networked state starts out zeroed, so give it sensible
                // values explicitly.
                SpeedMultiplier = 1f;
                FacingYaw = transform.eulerAngles.y;
            }

            if (!HasInputAuthority)
            {
                return;
            }

            if (playerCamera == null)
            {
                playerCamera = FindAnyObjectByType<ThirdPersonCamera>();
            }

            if (playerCamera != null)
            {
                playerCamera.SetTarget(transform);
            }

            // Make sure nothing else drives motion on a networked player.
            if (TryGetComponent(out ThirdPersonController legacyController))
            {
                legacyController.enabled = false;
            }
        }

        public override void FixedUpdateNetwork()
        {
            NetworkInputData input;

            // A bot with no one in the slot supplies its own input, so it
            // moves by exactly the code a human's packet drives instead of
            // being teleported between waypoints.
            if (GetInput(out input))
            {
                lastInput = input;
                missedInputTicks = 0;
            }
            else if (brain != null && brain.IsActive)
            {
                input = brain.CurrentInput;
                lastInput = input;
                missedInputTicks = 0;
            }
            else if (HasStateAuthority)
            {
                // No packet but we are authoritative: keep the player moving on
                // their last input for a few ticks. This covers a dropped packet
                // or a brief gap around clock sync, which would otherwise feel
                // like being stopped in your tracks.
                if (Object.InputAuthority.IsRealPlayer && missedInputTicks < maxRepeatedInputTicks)
                {
                    input = lastInput;
                    missedInputTicks++;
                }
                else
                {
                    // A genuinely absent human client gets nothing, so the
                    // server never simulates a player nobody is driving.
                    return;
                }
            }
            else
            {
                return;
            }

            if (playerSize != null && playerSize.IsEliminated)
            {
                // Eliminated: no movement.
                cc.Velocity = Vector3.zero;
                return;
            }

            float dt = Runner.DeltaTime;

            Vector3 velocity = cc.Velocity;
            bool grounded = cc.Grounded;

            UpdateRotation(input, dt);
            velocity = ApplyHorizontal(input, velocity, grounded, dt);
            velocity = ApplyVertical(input, velocity, grounded, dt);

            Vector3 before = transform.position;
            unityController.Move(velocity * dt);
            cc.Velocity = (transform.position - before) * Runner.TickRate;
            cc.Grounded = unityController.isGrounded;
        }

        private void UpdateRotation(NetworkInputData input, float dt)
        {
            bool firing = input.Buttons.IsSet(InputButton.Fire);

            bool useCamera =
                facingMode == FacingMode.Camera ||
                (facingMode == FacingMode.CameraWhenFiring && firing);

            float targetYaw;
            if (useCamera)
            {
                targetYaw = input.Yaw;
            }
            else if (input.Move.sqrMagnitude > 0.0025f)
            {
                Vector3 moveDirection = YawRelative(input.Move, input.Yaw);
                targetYaw = Mathf.Atan2(moveDirection.x, moveDirection.z) * Mathf.Rad2Deg;
            }
            else
            {
                targetYaw = FacingYaw;
            }

            bool snap = useCamera || firing;
            float rate = snap ? aimTurnSpeed : turnSpeed;

            FacingYaw = Mathf.MoveTowardsAngle(FacingYaw, targetYaw, rate * dt);
            transform.rotation = Quaternion.Euler(0f, FacingYaw, 0f);
        }

        private Vector3 ApplyHorizontal(
            NetworkInputData input,
            Vector3 velocity,
            bool grounded,
            float dt
        )
        {
            float speedMultiplier = playerSize != null
                ? playerSize.SpeedMultiplier
                : (SpeedMultiplier <= 0f ? 1f : SpeedMultiplier);

            // Speed powerup scales on top of the size penalty.
            if (playerPowerups != null)
            {
                speedMultiplier *= playerPowerups.SpeedMultiplier;
            }

            bool sprinting = input.Buttons.IsSet(InputButton.Sprint) && input.Move.sqrMagnitude > 0.01f;
            float maxSpeed = (sprinting ? sprintSpeed : walkSpeed) * speedMultiplier;

            Vector3 wishDirection = YawRelative(input.Move, input.Yaw);
            Vector3 wishVelocity = wishDirection * maxSpeed;

            // Slow down when redirecting, so turning has a cost.
            if (turnSpeedPenalty > 0f && wishVelocity.sqrMagnitude > 0.0001f)
            {
                Vector3 current = new Vector3(velocity.x, 0f, velocity.z);
                if (current.sqrMagnitude > 0.0001f)
                {
                    float alignment = Vector3.Dot(current.normalized, wishVelocity.normalized);
                    float scale = Mathf.Lerp(1f - turnSpeedPenalty, 1f, Mathf.InverseLerp(-1f, 1f, alignment));
                    wishVelocity *= scale;
                }
            }

            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);

            bool accelerating = wishVelocity.sqrMagnitude > horizontal.sqrMagnitude;

            float rate = grounded
                ? (accelerating ? groundAcceleration : groundDeceleration)
                : (accelerating ? airAcceleration : airDeceleration);

            if (!grounded && velocity.y < -terminalFallSpeed * 0.8f)
            {
                rate *= skydiveControl;
            }

            // Zero-G steers with ground-strength control, so a flying player
            // doesn't keep sliding at full speed.
            if (playerPowerups != null && playerPowerups.IsFlying)
            {
                rate = groundAcceleration;
            }

            horizontal = Vector3.MoveTowards(horizontal, wishVelocity, rate * dt);

            velocity.x = horizontal.x;
            velocity.z = horizontal.z;

            return velocity;
        }

        private Vector3 ApplyVertical(
            NetworkInputData input,
            Vector3 velocity,
            bool grounded,
            float dt
        )
        {
            if (playerPowerups != null && playerPowerups.IsFlying)
            {
                return ApplyFlight(input, velocity, dt);
            }

            if (grounded)
            {
                CoyoteTimer = coyoteTime;

                if (velocity.y < 0f)
                {
                    velocity.y = groundedStickForce;
                }
            }
            else
            {
                CoyoteTimer = Mathf.Max(0f, CoyoteTimer - dt);
            }

            bool jumpPressed = input.Buttons.WasPressed(PreviousButtons, InputButton.Jump);

            if (jumpPressed && CoyoteTimer > 0f)
            {
                float jumpMultiplier = playerPowerups != null ? playerPowerups.JumpMultiplier : 1f;
                velocity.y = jumpImpulse * jumpMultiplier;
                CoyoteTimer = 0f;
            }

            float gravityScale = velocity.y < 0f ? fallGravityMultiplier : 1f;
            velocity.y += gravity * gravityScale * dt;

            if (terminalFallSpeed > 0f && velocity.y < -terminalFallSpeed)
            {
                velocity.y = -terminalFallSpeed;
            }

            PreviousButtons = input.Buttons;

            return velocity;
        }

        /// <summary>
        /// Powerup flight. Hovers at the powerup's hover height, climbs while
        /// jump is held, and never rises past <see cref="zeroGMaxHeight"/>.
        /// </summary>
        private Vector3 ApplyFlight(NetworkInputData input, Vector3 velocity, float dt)
        {
            float buoyancy = playerPowerups.FlyRiseSpeed;
            float hover = playerPowerups.FlyHoverHeight;
            float rayLength = zeroGMaxHeight * 2f + 10f;

            // No floor under us reads as being above the cap, so the player
            // sinks rather than climbing away.
            float height = rayLength;
            Vector3 probe = transform.position + Vector3.up * 0.2f;
            if (Physics.Raycast(probe, Vector3.down, out RaycastHit hit, rayLength, flightGroundMask, QueryTriggerInteraction.Ignore))
            {
                height = probe.y - hit.point.y;
            }

            float targetVertical;
            if (height > zeroGMaxHeight)
            {
                // Over the cap: always down, jump included, so nobody floats
                // away off the top of the map.
                targetVertical = -buoyancy;
            }
            else if (input.Buttons.IsSet(InputButton.Jump))
            {
                targetVertical = buoyancy * zeroGClimbRate;
            }
            else if (height > hover)
            {
                targetVertical = -buoyancy * 0.5f;
            }
            else if (height < hover - 0.3f)
            {
                targetVertical = buoyancy;
            }
            else
            {
                // Within the hover band: a small deterministic bob rather
                // than holding perfectly still.
                targetVertical = Mathf.Sin(Runner.SimulationTime * 1.5f) * 0.4f;
            }

            // Approach rather than snap, so rising and stopping both have weight.
            velocity.y = Mathf.MoveTowards(
                velocity.y,
                targetVertical,
                buoyancy * 1.8f * dt
            );

            PreviousButtons = input.Buttons;

            return velocity;
        }

        /// <summary>
        /// Converts input expressed in the camera's space into world space by
        /// rotating about the world up axis.
        /// </summary>
        private static Vector3 YawRelative(Vector2 move, float yaw)
        {
            if (move.sqrMagnitude < 0.0001f)
            {
                return Vector3.zero;
            }

            return Quaternion.Euler(0f, yaw, 0f) * new Vector3(move.x, 0f, move.y);
        }
    }
}
