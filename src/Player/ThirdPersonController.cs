/*
 * Moves a CharacterController each frame from the Move, Jump and Sprint actions. Update first
 * records any jump press. UpdateHorizontal then eases horizontal velocity toward a camera-relative
 * target, and UpdateVertical handles grounding, coyote time, jump buffering and gravity. Both
 * velocities go to one controller.Move call, after which UpdateRotation turns the body. The
 * grounded and jump-press timestamps carry state between frames, and Awake must resolve the
 * actions before OnEnable can enable them.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace DradeNor.Player
{
    /// <summary>
    /// Third-person character movement. Reads the project-wide Player actions directly so it
    /// works whatever device produced the input. Movement is relative to the camera, and the
    /// character turns to face either the camera or its travel direction.
    /// </summary>
    [RequireComponent(typeof(CharacterController))]
    public class ThirdPersonController : MonoBehaviour
    {
        /// <summary>
        /// FaceCamera only applies while a camera transform is known; otherwise the character faces
        /// its horizontal velocity.
        /// </summary>
        public enum RotationMode
        {
            FaceMoveDirection,
            FaceCamera
        }

        [Header("References")]
        [Tooltip("Input actions asset. Leave empty to use the project-wide actions.")]
        [SerializeField] private InputActionAsset inputActions;
        [Tooltip("Camera used for camera-relative movement. Defaults to Camera.main.")]
        [SerializeField] private Transform cameraTransform;

        [Header("Movement")]
        [SerializeField] private float walkSpeed = 5f;
        [SerializeField] private float sprintSpeed = 8f;
        [SerializeField] private float acceleration = 12f;
        [SerializeField] private float deceleration = 16f;
        [SerializeField] private RotationMode rotationMode = RotationMode.FaceCamera;
        [SerializeField] private float turnSpeed = 720f;

        [Header("Jump & Gravity")]
        [SerializeField] private float jumpHeight = 1.2f;
        [SerializeField] private float gravity = -25f;
        /// <summary>
        /// While grounded, this replaces any downward velocity so gravity does not keep building
        /// while standing still; gravity is still added after it, so the grounded value is this
        /// plus gravity times deltaTime.
        /// </summary>
        [SerializeField] private float groundedStickForce = -2f;
        [Tooltip("Jump still allowed this long after walking off a ledge.")]
        [SerializeField] private float coyoteTime = 0.12f;
        [Tooltip("Jump pressed this long before landing still triggers.")]
        [SerializeField] private float jumpBufferTime = 0.12f;

        private CharacterController controller;
        private InputAction moveAction;
        private InputAction jumpAction;
        private InputAction sprintAction;

        private Vector3 horizontalVelocity;
        private float verticalVelocity;
        /// <summary>
        /// Negative infinity makes Time.time minus the value infinite, so neither the coyote nor
        /// the buffer window is open until a real time is stored.
        /// </summary>
        private float lastGroundedTime = float.NegativeInfinity;
        private float lastJumpPressedTime = float.NegativeInfinity;

        /// <summary>Current velocity, horizontal and vertical. Zero when idle on the ground.</summary>
        public Vector3 Velocity => new Vector3(horizontalVelocity.x, verticalVelocity, horizontalVelocity.z);

        /// <summary>Whether the controller is touching the ground this frame.</summary>
        public bool IsGrounded => controller.isGrounded;

        /// <summary>Whether sprint is both held and producing movement.</summary>
        public bool IsSprinting { get; private set; }

        /// <summary>
        /// Scales both walk and sprint speed.
        /// </summary>
        public float SpeedMultiplier { get; set; } = 1f;

        private void Awake()
        {
            controller = GetComponent<CharacterController>();

            var asset = inputActions != null ? inputActions : InputSystem.actions;
            if (asset == null)
            {
                Debug.LogError("ThirdPersonController: no InputActionAsset assigned and no project-wide actions set.", this);
                // The actions stay null here, which is why OnEnable and OnDisable use
                // null-conditional calls.
                enabled = false;
                return;
            }

            moveAction = asset.FindAction("Player/Move", throwIfNotFound: true);
            jumpAction = asset.FindAction("Player/Jump", throwIfNotFound: true);
            sprintAction = asset.FindAction("Player/Sprint", throwIfNotFound: true);
        }

        private void OnEnable()
        {
            moveAction?.Enable();
            jumpAction?.Enable();
            sprintAction?.Enable();
        }

        private void OnDisable()
        {
            moveAction?.Disable();
            jumpAction?.Disable();
            sprintAction?.Disable();
        }

        private void Start()
        {
            // Without a main camera, movement falls back to world axes and facing falls back to
            // travel direction.
            if (cameraTransform == null && Camera.main != null)
            {
                cameraTransform = Camera.main.transform;
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;

            // Storing the press time rather than acting on it lets a press shortly before landing
            // still count through the jump buffer.
            if (jumpAction.WasPressedThisFrame())
            {
                lastJumpPressedTime = Time.time;
            }

            UpdateHorizontal(dt);
            // This runs before Move, so isGrounded reflects the previous frame's Move.
            UpdateVertical();

            Vector3 displacement = new Vector3(horizontalVelocity.x, verticalVelocity, horizontalVelocity.z) * dt;
            controller.Move(displacement);

            UpdateRotation(dt);
        }

        private void UpdateHorizontal(float dt)
        {
            // Clamping keeps diagonal keyboard input, such as (1, 1), at length 1, about (0.707,
            // 0.707), so diagonals are not faster.
            Vector2 input = Vector2.ClampMagnitude(moveAction.ReadValue<Vector2>(), 1f);
            Vector3 wishDir = CameraRelative(input);

            // The 0.01 squared threshold means a stick deflection under 0.1 does not count as
            // sprinting.
            IsSprinting = sprintAction.IsPressed() && input.sqrMagnitude > 0.01f;
            float targetSpeed = (IsSprinting ? sprintSpeed : walkSpeed) * SpeedMultiplier;

            Vector3 target = wishDir * targetSpeed;
            // Use a snappier curve when reversing or stopping so controls feel responsive.
            float rate = (target.sqrMagnitude > horizontalVelocity.sqrMagnitude) ? acceleration : deceleration;
            // The step scales with targetSpeed, which is the walk or sprint speed even with no
            // input, and with the walk speed when a zero multiplier leaves nothing to scale by.
            // At walk speed 5, stopping is 80 units/s² and starting is 60 units/s².
            horizontalVelocity = Vector3.MoveTowards(horizontalVelocity, target,
                rate * (targetSpeed > 0f ? targetSpeed : walkSpeed) * dt);
        }

        private void UpdateVertical()
        {
            if (controller.isGrounded)
            {
                lastGroundedTime = Time.time;
                if (verticalVelocity < 0f)
                {
                    verticalVelocity = groundedStickForce;
                }
            }

            // Example: the character was last grounded at 10.00 s and jump is pressed at 10.10 s
            // while airborne; 0.10 ≤ 0.12, so the jump still fires.
            bool withinCoyote = (Time.time - lastGroundedTime) <= coyoteTime;
            bool withinBuffer = (Time.time - lastJumpPressedTime) <= jumpBufferTime;

            if (withinCoyote && withinBuffer)
            {
                // Solves v² = 2·h·|g| for take-off speed, so gravity must be negative. With 1.2
                // and -25 this gives √60, about 7.75 units/s.
                verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);
                // Clearing both timestamps makes one press give one jump and stops the coyote
                // window from firing a second jump mid-air.
                lastGroundedTime = float.NegativeInfinity;
                lastJumpPressedTime = float.NegativeInfinity;
            }

            verticalVelocity += gravity * Time.deltaTime;
        }

        private void UpdateRotation(float dt)
        {
            Vector3 facing;
            if (rotationMode == RotationMode.FaceCamera && cameraTransform != null)
            {
                facing = Flatten(cameraTransform.forward);
            }
            else
            {
                facing = Flatten(horizontalVelocity);
            }

            // A zero facing vector can come from standing idle in FaceMoveDirection or from the
            // camera looking straight down. In that case the current rotation is kept rather than
            // building a degenerate look rotation.
            if (facing.sqrMagnitude < 0.0001f)
            {
                return;
            }

            Quaternion target = Quaternion.LookRotation(facing, Vector3.up);
            // Turning is capped at turnSpeed·dt degrees; at 720 and 60 fps that is 12° per frame.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target, turnSpeed * dt);
        }

        private Vector3 CameraRelative(Vector2 input)
        {
            if (cameraTransform == null)
            {
                // Input y maps to world Z and input x to world X.
                return new Vector3(input.x, 0f, input.y);
            }

            // Flattening before normalising means camera pitch does not shorten the forward vector
            // and slow movement.
            Vector3 forward = Flatten(cameraTransform.forward).normalized;
            Vector3 right = Flatten(cameraTransform.right).normalized;
            return (forward * input.y) + (right * input.x);
        }

        private static Vector3 Flatten(Vector3 v) => new Vector3(v.x, 0f, v.z);
    }
}
