using System;
using Fusion;
using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// A ring of fire that closes the arena in stages.
    ///
    /// Each stage first reveals the next, smaller circle, then moves the ring onto it
    /// over a while. Anyone standing outside the ring burns. Distances are measured on
    /// XZ only, so height never counts.
    ///
    /// It lives in the match scene, not a prefab, because the arena <i>is</i> that
    /// circle.
    /// </summary>
    public class FireStorm : NetworkBehaviour
    {
        /// <summary>One contraction of the circle: wait, then close over a while.</summary>
        [Serializable]
        public class Stage
        {
            [Tooltip("Seconds the next circle is shown on the map before the fire starts "
                   + "moving — time to get there.")]
            public float revealSeconds = 60f;

            [Tooltip("Seconds the ring takes to close. Long and slow, not a sudden jump.")]
            public float closeSeconds = 60f;

            [Tooltip("Radius at the end of this stage, as a fraction of the starting radius.")]
            [Range(0.02f, 1f)]
            public float endRadiusFraction = 0.6f;

            [Tooltip("Energy burned per second while caught outside, during this stage.")]
            public float damagePerSecond = 0.06f;
        }

        [Header("Arena")]
        [SerializeField] private float startRadius = 90f;

        [Tooltip("Seconds of grace at the very start of a match, before the first close.")]
        [SerializeField] private float openingCalm = 120f;

        [Tooltip("Extra seconds before the storm clock even starts, so players can land.")]
        [SerializeField] private float landingGrace = 30f;

        [Tooltip("Keep the wall out of sight until the fire first starts moving, so "
               + "the arena looks open at the start of a match.")]
        [SerializeField] private bool hideWallUntilFirstClose = true;

        [Header("Stages")]
        [SerializeField] private Stage[] stages = {
            new Stage { revealSeconds = 120f, closeSeconds =  90f, endRadiusFraction = 0.75f, damagePerSecond = 0.04f },
            new Stage { revealSeconds =  90f, closeSeconds =  75f, endRadiusFraction = 0.50f, damagePerSecond = 0.07f },
            new Stage { revealSeconds =  60f, closeSeconds =  55f, endRadiusFraction = 0.26f, damagePerSecond = 0.11f },
            new Stage { revealSeconds =  45f, closeSeconds =  40f, endRadiusFraction = 0.07f, damagePerSecond = 0.18f },
        };

        [Tooltip("How tall the wall of fire stands. Keep it low enough that it never "
               + "arches over the player's view.")]
        [SerializeField] private float wallHeight = 25f;

        [Tooltip("How often burning players take a tick of damage.")]
        [SerializeField] private float damageInterval = 0.5f;

        [Tooltip("How far a new circle can drift inside the old one. 0 keeps every "
               + "circle centred on the same spot, 1 lets it hug the very edge.")]
        [Range(0f, 1f)]
        [SerializeField] private float centreDrift = 0.85f;

        [Networked] public float CurrentRadius { get; private set; }
        [Networked] private Vector3 CenterPosition { get; set; }
        [Networked] private Vector3 PhaseStartCenter { get; set; }
        [Networked] private Vector3 PhaseTargetCenter { get; set; }
        [Networked] public NetworkBool NextCircleVisible { get; private set; }
        [Networked] private float NextRadius { get; set; }
        [Networked] private Vector3 NextCenter { get; set; }
        [Networked] private int StageIndex { get; set; }
        [Networked] public NetworkBool IsClosing { get; private set; }
        [Networked] private TickTimer PhaseTimer { get; set; }
        [Networked] private TickTimer DamageTimer { get; set; }
        [Networked] private float PhaseStartRadius { get; set; }

        private int lastReportedStage = -1;

        // --- The wall itself, drawn locally on every client from the networked numbers ---
        // A big tube of fire standing on the ring: just a material on a mesh.
        [Header("Wall")]
        [SerializeField] private Material wallMaterial;
        private Transform wall;
        private Renderer wallRenderer;
        private static Mesh tubeMesh;

        public static FireStorm Instance { get; private set; }
        public static event Action<int> StageChanged;

        public bool IsReady => Object != null && Object.IsValid && Runner != null;
        public float PhaseTimeRemaining => IsReady ? PhaseTimer.RemainingTime(Runner) ?? 0f : 0f;
        public bool HasStarted => IsReady && (IsClosing || StageIndex > 0);
        public float StartRadius => startRadius;

        // Falls back to this object's position until a centre has been networked.
        public Vector3 Center => IsReady && CenterPosition != Vector3.zero
            ? CenterPosition
            : transform.position;

        public override void Spawned()
        {
            Instance = this;
            CreateWall();
            lastReportedStage = StageIndex;

            if (!HasStateAuthority) return;

            CurrentRadius = startRadius;
            PhaseStartRadius = startRadius;
            CenterPosition = transform.position;
            PhaseStartCenter = CenterPosition;
            PhaseTargetCenter = CenterPosition;
            StageIndex = 0;
            IsClosing = false;
            NextCircleVisible = false;
            PhaseTimer = TickTimer.CreateFromSeconds(Runner, landingGrace + openingCalm);
            DamageTimer = TickTimer.CreateFromSeconds(Runner, damageInterval);
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (Instance == this) Instance = null;
        }

        public override void FixedUpdateNetwork()
        {
            if (HasStateAuthority)
            {
                AdvanceStorm();
                BurnPlayersOutside();
            }

            // A stage change is the one thing clients need to react to rather than
            // read frame by frame, so it's an event rather than another [Networked].
            if (StageIndex != lastReportedStage)
            {
                lastReportedStage = StageIndex;
                StageChanged?.Invoke(StageIndex);
            }
        }

        // Two beats per stage: show the next circle and let everyone walk to it, then
        // actually move. NextCircleVisible doubles as "the reveal phase is running".
        private void AdvanceStorm()
        {
            if (stages == null || stages.Length == 0) return;
            if (StageIndex >= stages.Length) return;

            Stage current = stages[StageIndex];

            if (!NextCircleVisible && !IsClosing)
            {
                // First ever stage waits out the landing grace and opening calm first.
                if (StageIndex == 0 && !PhaseTimer.ExpiredOrNotRunning(Runner)) return;

                RevealNextCircle(current);
                PhaseTimer = TickTimer.CreateFromSeconds(Runner, current.revealSeconds);
                return;
            }

            if (!PhaseTimer.ExpiredOrNotRunning(Runner))
            {
                if (IsClosing)
                {
                    float remaining = PhaseTimer.RemainingTime(Runner) ?? 0f;
                    float t = 1f - Mathf.Clamp01(remaining / Mathf.Max(current.closeSeconds, 0.0001f));
                    CurrentRadius = Mathf.Lerp(PhaseStartRadius, NextRadius, t);
                    CenterPosition = Vector3.Lerp(PhaseStartCenter, PhaseTargetCenter, t);
                }
                return;
            }

            // Reveal over — start closing.
            if (!IsClosing)
            {
                IsClosing = true;
                PhaseStartRadius = CurrentRadius;
                PhaseStartCenter = CenterPosition;
                PhaseTargetCenter = NextCenter;
                PhaseTimer = TickTimer.CreateFromSeconds(Runner, current.closeSeconds);
                return;
            }

            // Closing over — this stage is done, move to the next.
            CurrentRadius = NextRadius;
            CenterPosition = NextCenter;
            IsClosing = false;
            StageIndex++;

            if (StageIndex < stages.Length)
            {
                RevealNextCircle(stages[StageIndex]);
                PhaseTimer = TickTimer.CreateFromSeconds(Runner, stages[StageIndex].revealSeconds);
            }
            else
            {
                NextCircleVisible = false;
            }
        }

        private void RevealNextCircle(Stage stage)
        {
            NextRadius = startRadius * stage.endRadiusFraction;
            NextCenter = PickNextCenter(CurrentRadius, NextRadius);
            NextCircleVisible = true;
        }

        // Every ring sits inside the one before it, never across its line.
        private Vector3 PickNextCenter(float currentRadius, float nextRadius)
        {
            float room = Mathf.Max(0f, currentRadius - nextRadius) * centreDrift;
            Vector2 offset = UnityEngine.Random.insideUnitCircle * room;
            return CenterPosition + new Vector3(offset.x, 0f, offset.y);
        }

        // Every damage interval, shrinks anyone standing outside the ring by this
        // stage's rate.
        private void BurnPlayersOutside()
        {
            if (!HasStarted) return;
            if (!DamageTimer.ExpiredOrNotRunning(Runner)) return;

            DamageTimer = TickTimer.CreateFromSeconds(Runner, damageInterval);

            int i = Mathf.Clamp(StageIndex, 0, Mathf.Max(stages.Length - 1, 0));
            float rate = stages.Length != 0 ? stages[i].damagePerSecond : 0.05f;
            float perTick = rate * damageInterval;

            for (int p = 0; p < PlayerSize.All.Count; p++)
            {
                PlayerSize player = PlayerSize.All[p];
                if (player == null || player.IsEliminated) continue;
                if (player.Object == null || !player.Object.IsValid) continue;

                // XZ only, so height never counts.
                Vector3 offset = player.transform.position - Center;
                offset.y = 0f;
                if (offset.magnitude <= CurrentRadius) continue;

                player.Shrink(perTick);
            }
        }

        // ---- The wall -------------------------------------------------------------------
        // A tube one unit tall and one unit in radius, standing on its base, so scaling
        // X and Z by the radius puts it on the ring's line.

        private void CreateWall()
        {
            GameObject go = new GameObject("Storm Wall", typeof(MeshFilter), typeof(MeshRenderer));
            go.GetComponent<MeshFilter>().sharedMesh = TubeMesh();

            wall = go.transform;
            wall.SetParent(transform, false);
            wallRenderer = go.GetComponent<Renderer>();
            if (wallMaterial != null) wallRenderer.sharedMaterial = wallMaterial;

            wallRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            wallRenderer.receiveShadows = false;
            wallRenderer.enabled = !hideWallUntilFirstClose;
        }

        // One open cylinder shared by every storm instance — it's only ever read.
        private static Mesh TubeMesh()
        {
            if (tubeMesh != null) return tubeMesh;

            const int segments = 64;
            var vertices = new Vector3[(segments + 1) * 2];
            var uv = new Vector2[vertices.Length];
            var triangles = new int[segments * 6];

            for (int i = 0; i <= segments; i++)
            {
                float t = i / (float)segments;
                float a = t * Mathf.PI * 2f;
                Vector3 rim = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));

                vertices[i * 2]     = rim;
                vertices[i * 2 + 1] = rim + Vector3.up;

                // U repeats eight times around the ring.
                uv[i * 2]     = new Vector2(t * 8f, 0f);
                uv[i * 2 + 1] = new Vector2(t * 8f, 1f);
            }

            for (int i = 0; i < segments; i++)
            {
                int v = i * 2;
                int tri = i * 6;
                triangles[tri]     = v;
                triangles[tri + 1] = v + 1;
                triangles[tri + 2] = v + 2;
                triangles[tri + 3] = v + 2;
                triangles[tri + 4] = v + 1;
                triangles[tri + 5] = v + 3;
            }

            tubeMesh = new Mesh { name = "Storm Tube" };
            tubeMesh.SetVertices(vertices);
            tubeMesh.SetUVs(0, uv);
            tubeMesh.SetTriangles(triangles, 0);
            tubeMesh.RecalculateNormals();
            tubeMesh.RecalculateBounds();
            return tubeMesh;
        }

        private void Update()
        {
            if (wall == null) return;

            bool shownNow = !hideWallUntilFirstClose || IsClosing || StageIndex > 0;
            if (wallRenderer != null && wallRenderer.enabled != shownNow) wallRenderer.enabled = shownNow;

            float radius = Mathf.Max(CurrentRadius, 0.1f);
            wall.localScale = new Vector3(radius, wallHeight, radius);

            // Follows the networked centre, at this object's own height.
            Vector3 centre = Center;
            wall.position = new Vector3(centre.x, transform.position.y, centre.z);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color(1f, 0.35f, 0.1f, 0.8f);
            DrawCircle(startRadius);

            if (stages == null) return;
            foreach (Stage stage in stages)
            {
                Gizmos.color = new Color(1f, 0.6f, 0.2f, 0.5f);
                DrawCircle(startRadius * stage.endRadiusFraction);
            }
        }

        private void DrawCircle(float radius)
        {
            const int segments = 48;
            Vector3 previous = transform.position + new Vector3(radius, 0f, 0f);
            for (int i = 1; i <= segments; i++)
            {
                float a = i / (float)segments * Mathf.PI * 2f;
                Vector3 next = transform.position + new Vector3(
                    Mathf.Cos(a) * radius,
                    0f,
                    Mathf.Sin(a) * radius);
                Gizmos.DrawLine(previous, next);
                previous = next;
            }
        }
    }
}
