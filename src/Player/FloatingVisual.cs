using UnityEngine;
using DradeNor.Gameplay;

namespace DradeNor.Player
{
    /// <summary>
    /// Sells the DradeNor look: a soft silhouette floating over the ground
    /// rather than sitting on its feet, with a light bob and a lean into the
    /// direction of travel.
    ///
    /// Lives on the player root and moves only its model child, so the tilt
    /// and bob are pure presentation: nothing here feeds back into movement,
    /// so it can never affect hit detection or the simulation. Every client
    /// computes its own model pose from replicated state, so you see everyone
    /// hovering, including remote players.
    /// </summary>
    public class FloatingVisual : MonoBehaviour
    {
        [Header("Hover")]
        [Tooltip("How far above its normal position the model sits.")]
        [SerializeField] private float hoverHeight = 0.35f;

        [SerializeField] private float bobAmplitude = 0.08f;

        [SerializeField] private float bobFrequency = 1.5f;

        [Header("Lean")]
        [Tooltip("Degrees of tilt at full speed, in the direction of travel.")]
        [SerializeField] private float leanAngle = 10f;

        [SerializeField] private float leanSmoothing = 8f;

        [Tooltip("Speed treated as 'full speed' for the lean.")]
        [SerializeField] private float referenceSpeed = 6f;

        [Header("Spin")]
        [Tooltip("Degrees per second of idle turn. 0 to disable.")]
        [SerializeField] private float idleSpin;

        [Header("References")]
        [Tooltip("The model to float. Defaults to the first child.")]
        [SerializeField] private Transform visual;

        private Vector3 basePosition;
        private float phase;
        private Vector3 smoothedLean;
        private CharacterController controller;
        private Fusion.NetworkCharacterController networkController;
        private PlayerSize playerSize;
        private Vector3 lastPosition;

        private void Awake()
        {
            if (visual == null && transform.childCount > 0)
            {
                visual = transform.GetChild(0);
            }

            if (visual != null)
            {
                basePosition = visual.localPosition;
            }

            controller = GetComponent<CharacterController>();
            networkController = GetComponent<Fusion.NetworkCharacterController>();
            TryGetComponent(out playerSize);
            lastPosition = transform.position;

            // Desynchronise players so a room of them doesn't hover in step.
            phase = Random.value * Mathf.PI * 2f;
        }

        private void LateUpdate()
        {
            if (visual == null) return;

            float dt = Time.deltaTime;
            float scale = playerSize != null ? Mathf.Max(0.1f, playerSize.Size) : 1f;
            float yOffset = playerSize != null ? playerSize.VisualYOffset : 0f;

            float bob = Mathf.Sin(Time.time * bobFrequency * Mathf.PI * 2f + phase) * bobAmplitude * scale;
            visual.localPosition = basePosition + Vector3.up * (hoverHeight * scale + bob + yOffset);

            // Lean. Prefer the networked controller's velocity, which every
            // client has; otherwise the CharacterController's, and failing
            // that, work it out from how far the player moved.
            Vector3 velocity = CurrentVelocity(dt);

            Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
            Vector3 targetLean = Vector3.zero;

            if (horizontal.sqrMagnitude > 0.01f && referenceSpeed > 0f)
            {
                float speed01 = Mathf.Clamp01(horizontal.magnitude / referenceSpeed);

                // Tilt towards the direction of travel. Expressing the
                // velocity in the player's own frame gives a pitch and roll
                // that are right in every direction.
                Vector3 inverse = transform.InverseTransformDirection(horizontal.normalized);
                targetLean = new Vector3(inverse.z, 0f, -inverse.x) * (speed01 * leanAngle);
            }

            smoothedLean = Vector3.Lerp(smoothedLean, targetLean, 1f - Mathf.Exp(-leanSmoothing * dt));

            Quaternion lean = Quaternion.Euler(smoothedLean);
            Quaternion spin = idleSpin != 0f
                ? Quaternion.Euler(0f, Time.time * idleSpin, 0f)
                : Quaternion.identity;

            visual.localRotation = lean * spin;
        }

        private Vector3 CurrentVelocity(float dt)
        {
            if (networkController != null && networkController.Object != null && networkController.Object.IsValid)
            {
                // The right source on every client: the movement code writes
                // the motion it actually applied back into this each tick.
                return networkController.Velocity;
            }

            if (controller != null)
            {
                if (controller.velocity.sqrMagnitude > 0f)
                {
                    lastPosition = transform.position;
                    return controller.velocity;
                }
            }

            // Last resort: work out the speed from how far this root moved,
            // which is correct however the transform was produced.
            if (dt <= 0f) return Vector3.zero;

            Vector3 derived = (transform.position - lastPosition) / dt;
            lastPosition = transform.position;
            return derived;
        }
    }
}
