using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Kills any player who falls below the water surface.
    /// </summary>
    public class WaterHazard : MonoBehaviour
    {
        [Header("Surface")]
        [Tooltip("Raises or lowers the killing line relative to this object.")]
        [SerializeField] private float surfaceOffset;

        [Tooltip("How deep the feet must go before it counts. Stops a wave clipping a player " +
                 "standing on the shore.")]
        [SerializeField] private float killDepth = 0.25f;

        [Header("Area")]
        [Tooltip("Only drown players over the plane itself. Off means the whole level below " +
                 "the surface is deadly, which is handy for a bottomless pit.")]
        [SerializeField] private bool limitToPlaneBounds = true;

        [Tooltip("Extra margin around the plane's edges.")]
        [SerializeField] private float boundsPadding = 0.5f;

        private Bounds area;
        private bool hasArea;

        /// <summary>Height the water surface is considered to be at.</summary>
        public float SurfaceY => transform.position.y + surfaceOffset;

        private void Start()
        {
            var planeRenderer = GetComponentInChildren<Renderer>();
            if (planeRenderer != null)
            {
                area = planeRenderer.bounds;
                hasArea = true;

                // A plane stretched over the whole level makes dry land below the surface
                // count as water. Warn once — a lake is a few hundred units, never 1500.
                if (area.size.x > 600f || area.size.z > 600f)
                {
                    Debug.LogWarning(
                        $"{nameof(WaterHazard)}: this water is {area.size.x:0} x {area.size.z:0} units. " +
                        $"Every bit of terrain below y={SurfaceY:0.0} counts as water, including dry land. " +
                        "Scale the plane down to the actual lake.", this);
                }
            }
            else if (limitToPlaneBounds)
            {
                Debug.LogWarning(
                    $"{nameof(WaterHazard)}: no Renderer found, so the whole level below the surface counts as water.", this);
            }
        }

        private void Update()
        {
            float surface = SurfaceY;

            // Each player is checked by whoever holds its state authority, so the surface
            // needs no Collider.
            for (int i = 0; i < PlayerSize.All.Count; i++)
            {
                var player = PlayerSize.All[i];
                if (player == null || player.IsEliminated || player.Object == null
                    || !player.Object.IsValid || !player.HasStateAuthority) continue;
                if (IsInWater(player, surface)) player.Kill();
            }
        }

        private bool IsInWater(PlayerSize player, float surface)
        {
            Vector3 pos = player.transform.position;

            // Feet, not pivot — the pivot sits around the capsule's middle.
            var cc = player.Controller;
            float feet = cc != null ? pos.y + cc.center.y - cc.height * 0.5f : pos.y;
            if (feet > surface - killDepth) return false;

            if (!limitToPlaneBounds || !hasArea) return true;

            return pos.x >= area.min.x - boundsPadding && pos.x <= area.max.x + boundsPadding
                && pos.z >= area.min.z - boundsPadding && pos.z <= area.max.z + boundsPadding;
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(0.2f, 0.7f, 1f, 0.5f);
            var r = GetComponentInChildren<Renderer>();
            Vector3 size = r != null ? new Vector3(r.bounds.size.x, 0.02f, r.bounds.size.z) : new Vector3(10, 0.02f, 10);
            Gizmos.DrawCube(new Vector3(transform.position.x, SurfaceY - killDepth, transform.position.z), size);
        }
    }
}
