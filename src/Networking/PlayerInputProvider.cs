/*
 * Turns local Input System actions into the networked input that Fusion polls through OnInput.
 * Awake resolves the four actions, OnEnable and OnDisable switch them on and off, and Update
 * latches a jump press in jumpQueued until the next poll consumes it. Each poll also computes an
 * aim point with GetAimPoint. GetAimPoint raycasts from the camera and skips the local player,
 * hits that are too close and, in plane mode, anything that is not another player. Only OnInput of
 * the runner callbacks does any work.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Fusion;
using DradeNor.UI;

namespace DradeNor.Networking
{
    public class PlayerInputProvider : MonoBehaviour, INetworkRunnerCallbacks
    {
        [Tooltip("Input actions asset. Leave empty to use the project-wide actions.")]
        [SerializeField] private InputActionAsset inputActions;

        [Tooltip("Camera that decides aim direction. Found automatically if left empty.")]
        [SerializeField] private Player.ThirdPersonCamera playerCamera;

        [Tooltip("How far ahead to look for what the crosshair is pointing at.")]
        [SerializeField] private float aimDistance = 200f;
        [Tooltip("Layers the crosshair can lock onto.")]
        [SerializeField] private LayerMask aimMask = ~0;
        [Tooltip("Ignore anything closer than this, so a steep camera doesn't aim at your own feet.")]
        [SerializeField] private float minAimDistance = 3f;

        [Tooltip("Top-down cameras only: aim across a level plane instead of at the floor the camera happens to point at. Off for over-the-shoulder aiming.")]
        [SerializeField] private bool useAimPlane;
        [Tooltip("Height of that plane above the player.")]
        [SerializeField] private float aimPlaneHeight = 1.2f;

        private InputAction moveAction;
        private InputAction jumpAction;
        private InputAction sprintAction;
        private InputAction fireAction;

        /// <summary>
        /// Set only in Update and cleared after every OnInput, including the paused branch, so one
        /// press reaches at most one poll.
        /// </summary>
        private bool jumpQueued;

        /// <summary>
        /// RaycastNonAlloc writes at most 16 hits here and drops any beyond that; the hits come
        /// unsorted, so GetAimPoint searches them for the nearest.
        /// </summary>
        private readonly RaycastHit[] aimBuffer = new RaycastHit[16];

        private void Awake()
        {
            var actions = inputActions != null ? inputActions : InputSystem.actions;
            if (actions == null)
            {
                Debug.LogError($"{nameof(PlayerInputProvider)}: no InputActionAsset assigned and no project-wide actions set.", this);
                // Disabling leaves the action fields null, which is why OnEnable and OnDisable use
                // null-conditional calls.
                enabled = false;
                return;
            }

            // Passing true makes FindAction throw when the map or action is missing, instead of
            // returning null.
            moveAction = actions.FindAction("Player/Move", true);
            jumpAction = actions.FindAction("Player/Jump", true);
            sprintAction = actions.FindAction("Player/Sprint", true);
            fireAction = actions.FindAction("Player/Attack", true);
        }

        private void OnEnable()
        {
            moveAction?.Enable();
            jumpAction?.Enable();
            sprintAction?.Enable();
            fireAction?.Enable();
        }

        private void OnDisable()
        {
            moveAction?.Disable();
            jumpAction?.Disable();
            sprintAction?.Disable();
            fireAction?.Disable();
        }

        private void Update()
        {
            // WasPressedThisFrame is true only on the press frame, and OnInput may not run in that
            // frame, so the press is kept until polled.
            if (jumpAction != null && jumpAction.WasPressedThisFrame())
                jumpQueued = true;
        }

        public void OnInput(NetworkRunner runner, NetworkInput input)
        {
            // Keep the camera aiming where you were, but don't move or fire.
            if (PauseMenu.IsOpen)
            {
                // Move, Buttons and AimPoint stay at their defaults, so no movement, jump, sprint
                // or fire reaches the simulation while paused.
                input.Set(new NetworkInputData
                {
                    Yaw = playerCamera != null ? playerCamera.Yaw : transform.eulerAngles.y,
                    Pitch = playerCamera != null ? playerCamera.Pitch : 0f,
                });
                // Dropping the latch keeps a jump pressed while the menu was open from firing once
                // it closes.
                jumpQueued = false;
                return;
            }

            if (playerCamera == null)
                playerCamera = FindAnyObjectByType<Player.ThirdPersonCamera>();

            var data = new NetworkInputData
            {
                Move = Vector2.ClampMagnitude(moveAction.ReadValue<Vector2>(), 1f),
                Yaw = playerCamera != null ? playerCamera.Yaw : transform.eulerAngles.y,
                Pitch = playerCamera != null ? playerCamera.Pitch : 0f,
                AimPoint = GetAimPoint(),
            };

            // Queued jumps survive a fixed-update tick that happened before the press frame.
            data.Buttons.Set(InputButton.Jump, jumpQueued || jumpAction.IsPressed());
            // Sprint and Fire send the held state, so they stay set on every poll while the button
            // is down.
            data.Buttons.Set(InputButton.Sprint, sprintAction.IsPressed());
            data.Buttons.Set(InputButton.Fire, fireAction.IsPressed());

            input.Set(data);
            jumpQueued = false;
        }

        /// <summary>What the crosshair is pointing at, so projectiles fly exactly where the player aimed.</summary>
        private Vector3 GetAimPoint()
        {
            // Without a camera the aim point is aimDistance straight ahead of this object.
            if (playerCamera == null)
                return transform.position + transform.forward * aimDistance;

            Vector3 origin = playerCamera.AimOrigin;
            Vector3 direction = playerCamera.AimDirection;

            // Over a top-down camera the centre ray lands wherever the floor geometry happens to
            // be, so with the player wandering around the shot would drift beneath them. Aiming
            // across a flat plane instead means the shot only changes when the crosshair moves.
            Vector3 fallback = useAimPlane ? AimOnPlane(origin, direction) : origin + direction * aimDistance;

            // Trigger colliders are ignored, so trigger volumes never capture the crosshair.
            int hits = Physics.RaycastNonAlloc(origin, direction, aimBuffer, aimDistance, aimMask, QueryTriggerInteraction.Ignore);
            Transform self = Gameplay.PlayerSize.Local != null ? Gameplay.PlayerSize.Local.transform : null;

            float nearest = float.MaxValue;
            Vector3 point = fallback;
            for (int i = 0; i < hits; i++)
            {
                var hit = aimBuffer[i];
                // IsChildOf is also true for the transform itself, so both the local player's root
                // and its children are skipped.
                if (self != null && hit.transform.IsChildOf(self)) continue;
                // Drops hits inside minAimDistance and any hit no closer than the best one found
                // so far.
                if (hit.distance < minAimDistance || hit.distance >= nearest) continue;

                // With the aim plane, only other players take precedence over it.
                if (useAimPlane && hit.collider.GetComponentInParent<Gameplay.PlayerSize>() == null)
                    continue;

                nearest = hit.distance;
                point = hit.point;
            }
            // When no hit qualifies, the plane point or the long-ray point is returned.
            return point;
        }

        /// <summary>Intersection of the aim ray with a horizontal plane a little above the player's feet.</summary>
        private Vector3 AimOnPlane(Vector3 origin, Vector3 direction)
        {
            // The plane follows the local player's height, or this object's height when no local
            // player exists.
            float planeY = (Gameplay.PlayerSize.Local != null
                ? Gameplay.PlayerSize.Local.transform.position.y
                : transform.position.y) + aimPlaneHeight;

            // Looking level or straight up there's no floor ahead; fall back to a long ray.
            if (direction.y < -0.0001f)
            {
                // Worked example: origin.y 10, planeY 1.2, direction.y -0.5 gives (1.2 - 10) /
                // -0.5 = 17.6 units along the ray.
                float distance = (planeY - origin.y) / direction.y;
                // Intersections outside the open range (minAimDistance, aimDistance) fall through
                // to the long ray, as does any direction that is not pointing downward.
                if (distance > minAimDistance && distance < aimDistance)
                    return origin + direction * distance;
            }
            return origin + direction * aimDistance;
        }

        #region Unused INetworkRunnerCallbacks
        /// <summary>
        /// These bodies are empty; they are present because INetworkRunnerCallbacks requires every
        /// member.
        /// </summary>
        public void OnPlayerJoined(NetworkRunner runner, PlayerRef player) { }
        public void OnPlayerLeft(NetworkRunner runner, PlayerRef player) { }
        public void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input) { }
        public void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason) { }
        public void OnConnectedToServer(NetworkRunner runner) { }
        public void OnDisconnectedFromServer(NetworkRunner runner, Fusion.Sockets.NetDisconnectReason reason) { }
        public void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }
        public void OnConnectFailed(NetworkRunner runner, Fusion.Sockets.NetAddress remoteAddress, Fusion.Sockets.NetConnectFailedReason reason) { }
        public void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message) { }
        public void OnSessionListUpdated(NetworkRunner runner, System.Collections.Generic.List<SessionInfo> sessionList) { }
        public void OnCustomAuthenticationResponse(NetworkRunner runner, System.Collections.Generic.Dictionary<string, object> data) { }
        public void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken) { }
        public void OnSceneLoadDone(NetworkRunner runner) { }
        public void OnSceneLoadStart(NetworkRunner runner) { }
        public void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
        public void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player) { }
        public void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, Fusion.Sockets.ReliableKey key, System.ReadOnlySpan<byte> data) { }
        public void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, Fusion.Sockets.ReliableKey key, float progress) { }
        #endregion
    }
}
