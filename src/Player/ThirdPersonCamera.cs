using UnityEngine;
using UnityEngine.InputSystem;
using DradeNor.Gameplay;
using DradeNor.UI;

namespace DradeNor.Player
{
    /// <summary>
    /// Third-person follow camera. Orbits a pivot above the local player, driven by the
    /// project-wide <c>Look</c> action. Collision against the scene keeps the camera off
    /// walls, and input is suppressed while the pause menu or end screen is open.
    /// </summary>
    public class ThirdPersonCamera : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private Transform target;
        [Tooltip("Input actions asset. Leave empty to use the project-wide actions.")]
        [SerializeField] private InputActionAsset inputActions;

        [Header("Framing")]
        [SerializeField] private Vector3 pivotOffset = new Vector3(0f, 1.5f, 0f);
        [Tooltip("Over-the-shoulder offset (x = right, y = up). Leave at zero for a centred top-down view.")]
        [SerializeField] private Vector2 shoulderOffset = new Vector2(1f, 0.15f);
        [Tooltip("Shifts the framing ahead of the player. Leave at 0 — the shoulder offset moves the character aside without swinging the view when you turn.")]
        [SerializeField] private float lookAhead = 0f;
        [SerializeField] private float distance = 5f;
        [SerializeField] private float followSmoothTime = 0.08f;

        [Header("Look")]
        [SerializeField] private float mouseSensitivity = 0.12f;
        [SerializeField] private float gamepadSensitivity = 180f;
        [Tooltip("Smooths the aim. Small values only — this adds a little input delay.")]
        [SerializeField, Range(0f, 0.15f)] private float lookSmoothTime = 0.03f;
        [Tooltip("Pitch the camera starts at. High values look down on the player.")]
        [SerializeField] private float startPitch = 10f;
        [SerializeField] private float minPitch = -35f;
        [Tooltip("How far down you can tilt. 89 is straight down.")]
        [SerializeField] private float maxPitch = 75f;
        [SerializeField] private bool invertY;

        // Zoom scale applied to the framing. 1 is the baseline; values between the minimum
        // and maximum zoom in or out around it.
        private const float maxFramingScale = 2f;
        private float framingScale = 1f;

        [Header("Collision")]
        [SerializeField] private LayerMask collisionMask = ~0;
        [SerializeField] private float collisionRadius = 0.35f;
        [SerializeField] private float minDistance = 0.8f;
        [Tooltip("Never let the camera sit closer than this above the ground, which is what causes terrain to clip through the view.")]
        [SerializeField] private float minHeightAboveGround = 0.6f;
        [Tooltip("Gap kept between the camera and any wall it pulls up against.")]
        [SerializeField] private float wallPadding = 0.25f;

        [Header("Cursor")]
        [SerializeField] private bool lockCursor = true;

        private InputAction lookAction;
        private float yaw;
        private float pitch;
        private float targetYaw;
        private float targetPitch;
        private float yawVelocity;
        private float pitchVelocity;
        private float currentDistance;
        private Vector3 pivotVelocity;
        private Vector3 smoothedPivot;
        private readonly RaycastHit[] hitBuffer = new RaycastHit[16];
        private int sceneryMask;
        private float shoulderBlend = 1f;

        /// <summary>Horizontal aim direction in degrees.</summary>
        public float Yaw => yaw;

        /// <summary>Vertical aim in degrees, positive pitched upwards.</summary>
        public float Pitch => pitch;

        /// <summary>Distance from the camera to the focus point.</summary>
        public float Distance
        {
            get => distance;
            set => distance = Mathf.Max(0f, value);
        }

        /// <summary>
        /// Scales the framing together: pivot offset, distance from the player, shoulder offset
        /// and look-ahead. Clamped between 0.1 and the maximum framing scale.
        /// </summary>
        public float FramingScale
        {
            get => framingScale;
            set => framingScale = Mathf.Clamp(value, 0.1f, maxFramingScale);
        }

        /// <summary>World position gameplay should aim from.</summary>
        public Vector3 AimOrigin => transform.position;

        /// <summary>World direction gameplay should aim along.</summary>
        public Vector3 AimDirection => transform.forward;

        /// <summary>
        /// Points the camera at a new character and snaps to it.
        /// </summary>
        public void SetTarget(Transform newTarget)
        {
            target = newTarget;
            if (target != null)
            {
                smoothedPivot = target.position + pivotOffset;
                // Faces the camera the way the character faces, with no swing from the previous
                // yaw.
                yaw = targetYaw = target.eulerAngles.y;
            }
        }

        private void Awake()
        {
            var asset = inputActions != null ? inputActions : InputSystem.actions;
            if (asset == null)
            {
                Debug.LogError("ThirdPersonCamera: no InputActionAsset assigned and no project-wide actions set.", this);
                enabled = false;
                return;
            }

            // Throws if the action is missing, so a renamed action fails here rather than with a
            // null later in the frame.
            lookAction = asset.FindAction("Player/Look", throwIfNotFound: true);

            currentDistance = distance;
            // Starts from the clamped value so an out-of-range startPitch cannot place the camera
            // outside the pitch limits.
            pitch = targetPitch = Mathf.Clamp(startPitch, minPitch, maxPitch);

            int playerLayer = LayerMask.NameToLayer("Player");
            // Hits on the Player layer are left out of every camera query, not only the local
            // player's.
            sceneryMask = playerLayer >= 0
                ? collisionMask.value & ~(1 << playerLayer)
                : collisionMask.value;

            ApplyDetailCulling();
        }

        private void ApplyDetailCulling()
        {
            int detailLayer = LayerMask.NameToLayer("Detail");
            if (detailLayer < 0 || !TryGetComponent(out Camera cam))
            {
                return;
            }

            // The property hands back a copy, so the edited array has to be assigned back for it
            // to take effect.
            float[] distances = cam.layerCullDistances;
            distances[detailLayer] = GraphicsQuality.DetailDistance;
            cam.layerCullDistances = distances;

            // Spherical culling measures from the camera rather than along its view axis, so
            // decorations are not hidden just for being behind the focus point at close range.
            cam.layerCullSpherical = true;
        }

        private void OnEnable()
        {
            GraphicsQuality.Changed += ApplyDetailCulling;
            // Null-conditional because Awake may have returned before lookAction was found.
            lookAction?.Enable();
            if (lockCursor)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        private void OnDisable()
        {
            GraphicsQuality.Changed -= ApplyDetailCulling;
            lookAction?.Disable();
            if (lockCursor)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        private void Start()
        {
            SetTarget(target);

            // Keep the near clip small so the character is not cut off when the collision
            // push-in brings the camera close.
            if (TryGetComponent(out Camera cam))
            {
                cam.nearClipPlane = Mathf.Min(cam.nearClipPlane, 0.05f);
            }
        }

        private void LateUpdate()
        {
            // A late-joining client may have no avatar yet, or the network object may have
            // been replaced since the camera started. Remain framed on the current local player.
            if (target == null && PlayerSize.Local != null)
            {
                SetTarget(PlayerSize.Local.transform);
            }

            if (target == null)
            {
                return;
            }

            ApplyLookInput();

            float framing = FramingScale;

            // Runs in LateUpdate so the target has already moved this frame; the pivot height and
            // the shoulder offset both scale with framing.
            Vector3 pivotBase = target.position + pivotOffset * framing;
            Vector3 ahead = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward * (lookAhead * framing);
            Vector3 desiredPivot = pivotBase + ahead;
            // SmoothDamp needs pivotVelocity to carry over between frames. SetTarget snaps
            // smoothedPivot so a new target is not glided to from the old spot.
            smoothedPivot = Vector3.SmoothDamp(smoothedPivot, desiredPivot, ref pivotVelocity, followSmoothTime);

            Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
            Vector3 shoulderPivot = smoothedPivot
                + rotation * Vector3.right * (shoulderOffset.x * framing)
                + Vector3.up * (shoulderOffset.y * framing);

            // Collision duck-and-swivel: when the shoulder side is blocked, the shoulder offset
            // is first blended back toward the pivot, and only then is the distance pulled in.
            float desired = ResolveCollision(smoothedPivot, ref shoulderPivot, rotation, framing);

            // Spring arm behaviour: snap in when hitting a wall, ease back out once clear.
            float collisionStiffness = distance * framing * 12f;
            float releaseStiffness = distance * framing * 2f;
            float stiffness = desired < currentDistance ? collisionStiffness : releaseStiffness;
            // currentDistance is the smoothed arm length and only ever eases toward what
            // ResolveCollision allows.
            currentDistance = Mathf.MoveTowards(currentDistance, desired, stiffness * Time.deltaTime);

            Vector3 position = shoulderPivot - rotation * Vector3.forward * currentDistance;

            // Keep the camera off the ground. Without this, walking over uneven terrain drops
            // the camera low enough for the ground plane to cut through the view.
            if (minHeightAboveGround > 0f
                && Physics.Raycast(position + Vector3.up * 0.5f, Vector3.down, out RaycastHit floor, 8f, sceneryMask, QueryTriggerInteraction.Ignore))
            {
                float floorHeight = floor.point.y + minHeightAboveGround;
                if (position.y < floorHeight)
                {
                    position.y = floorHeight;
                }
            }

            // Runs after the ground lift, so a low ceiling wins and keeps the camera 0.35 below
            // it.
            if (Physics.Raycast(position, Vector3.up, out RaycastHit ceiling, 1.5f, sceneryMask, QueryTriggerInteraction.Ignore))
            {
                position.y = Mathf.Min(position.y, ceiling.point.y - 0.35f);
            }

            transform.position = position;
            transform.rotation = rotation;
        }

        private void ApplyLookInput()
        {
            // Returning here also skips smoothing, so the view freezes where it is until the menu
            // closes.
            if (PauseMenu.IsOpen || MatchEndScreen.IsOpen)
            {
                return;
            }

            Vector2 look = lookAction.ReadValue<Vector2>();
            bool usingGamepad = lookAction.activeControl?.device is Gamepad;

            float scale = SettingsPanel.Sensitivity;
            // XOR: either setting flips the vertical axis, and enabling both cancels out.
            bool invert = invertY ^ SettingsPanel.InvertY;

            // The mouse delta is already distance travelled, so it is not scaled by deltaTime.
            Vector2 delta = usingGamepad
                ? look * (gamepadSensitivity * scale) * Time.deltaTime
                : look * (mouseSensitivity * scale);

            targetYaw += delta.x;
            targetPitch += invert ? delta.y : -delta.y;
            // Only the target is clamped. The smoothed pitch follows it inside the same limits.
            targetPitch = Mathf.Clamp(targetPitch, minPitch, maxPitch);

            if (lookSmoothTime <= 0f)
            {
                yaw = targetYaw;
                pitch = targetPitch;
                return;
            }

            yaw = Mathf.SmoothDampAngle(yaw, targetYaw, ref yawVelocity, lookSmoothTime);
            pitch = Mathf.SmoothDampAngle(pitch, targetPitch, ref pitchVelocity, lookSmoothTime);
        }

        /// <summary>
        /// Finds where the camera is allowed to sit. Returns the distance to use this frame
        /// and, by reference, a possibly shifted shoulder pivot (the duck-and-swivel).
        /// Hits on the local player are ignored.
        /// </summary>
        private float ResolveCollision(Vector3 pivot, ref Vector3 shoulderPivot, Quaternion rotation, float framing)
        {
            float baseDistance = distance * framing;

            // Duck and swivel: if the way from the pivot to the shoulder is blocked, blend the
            // shoulder pivot back toward the centre pivot.
            Vector3 pivotToShoulder = shoulderPivot - pivot;
            // The length check avoids normalizing a zero vector when the shoulder offset is zero.
            // The extra collisionRadius lets the sphere reach past the shoulder point.
            bool sideBlocked = pivotToShoulder.sqrMagnitude > 0.0001f
                && NearestHit(pivot, pivotToShoulder.normalized,
                    pivotToShoulder.magnitude + collisionRadius, out _);
            // At 6 per second the shoulder swings fully in or out in about 0.17 s, instead of
            // jumping when a wall appears.
            shoulderBlend = Mathf.MoveTowards(
                shoulderBlend,
                sideBlocked ? 0f : 1f,
                6f * Time.deltaTime);
            shoulderPivot = Vector3.Lerp(pivot, shoulderPivot, shoulderBlend);

            Vector3 backward = rotation * Vector3.back;

            // Cast from the possibly shifted shoulder pivot, so the distance matches where the
            // camera will actually sit.
            if (NearestHit(shoulderPivot, backward, baseDistance, out float nearest))
            {
                // Pulls in wallPadding short of the hit, but never closer than minDistance.
                return Mathf.Max(minDistance, nearest - wallPadding);
            }

            return baseDistance;
        }

        private bool NearestHit(Vector3 origin, Vector3 direction, float maxDistance, out float nearest)
        {
            nearest = float.MaxValue;
            // Only the first 16 hits fit in the buffer. Further hits are dropped, and so is the
            // nearest one if it falls outside those 16.
            int count = Physics.SphereCastNonAlloc(origin, collisionRadius, direction,
                hitBuffer, maxDistance, sceneryMask, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < count; i++)
            {
                // IsChildOf is also true for the target itself, so the player's own colliders
                // never count as blockers.
                if (!hitBuffer[i].transform.IsChildOf(target) && hitBuffer[i].distance < nearest)
                {
                    nearest = hitBuffer[i].distance;
                }
            }
            // False when nothing but the target was hit, which leaves nearest at float.MaxValue.
            return nearest < float.MaxValue;
        }
    }
}
