using System.Collections.Generic;
using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Flashes a short-lived line from the shooter to the shot's end on every gun fire, on
    /// every client. Pooled and scene-local — no networking, no prefab, no named assets that
    /// could go missing, because it's built in code.
    /// </summary>
    public class ShotTracerEffect : MonoBehaviour
    {
        [SerializeField] private Color startColor = new Color(1f, 0.9f, 0.5f, 0.9f);
        [SerializeField] private Color endColor = new Color(1f, 0.6f, 0.2f, 0f);
        [SerializeField] private float width = 0.08f;
        [SerializeField] private float lifetime = 0.09f;

        [Header("Laser beam")]
        [SerializeField] private Color beamColor = new Color(1f, 0.15f, 0.2f);
        [SerializeField] private float beamWidth = 0.3f;
        [Tooltip("How many tracers can be visible at once.")]
        [SerializeField] private int poolSize = 12;

        private readonly List<LineRenderer> pool = new List<LineRenderer>();
        private readonly List<float> expiry = new List<float>();
        private Material sharedMaterial;
        private int next;

        // One beam, reused — a laser holds far longer than a pooled tracer lives.
        private LineRenderer beam;
        private float beamVisibleUntil;

        private void Awake()
        {
            Shader shader = Shader.Find("Sprites/Default")
                         ?? Shader.Find("Universal Render Pipeline/Particles/Unlit")
                         ?? Shader.Find("Universal Render Pipeline/Unlit");
            if (shader == null)
            {
                Debug.LogError("ShotTracerEffect: no usable shader found for tracers.", this);
                enabled = false;
                return;
            }

            // One shared material — LineRenderer instances each get their own color via
            // startColor/endColor, so sharing the material is fine and keeps this cheap.
            sharedMaterial = new Material(shader);

            for (int i = 0; i < poolSize; i++)
            {
                var go = new GameObject($"Tracer {i}", typeof(LineRenderer));
                go.transform.SetParent(transform, false);

                var line = go.GetComponent<LineRenderer>();
                line.sharedMaterial = sharedMaterial;
                line.positionCount = 2;
                line.useWorldSpace = true;
                line.startWidth = width;
                line.endWidth = width * 0.4f;
                line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                line.receiveShadows = false;
                line.enabled = false;

                pool.Add(line);
                expiry.Add(0f);
            }
        }

        private void OnEnable()
        {
            PlayerShooter.ShotFired += OnShotFired;
            PlayerShooter.LaserBeam += OnLaserBeam;
        }

        private void OnDisable()
        {
            PlayerShooter.ShotFired -= OnShotFired;
            PlayerShooter.LaserBeam -= OnLaserBeam;
        }

        private void OnLaserBeam(Vector3 from, Vector3 to, bool hitting)
        {
            if (beam == null) beam = CreateBeam();

            beam.enabled = true;
            beam.SetPosition(0, from);
            beam.SetPosition(1, to);

            // White-hot where it's connected, so the eye tells "in contact" from "pointing".
            Color c = hitting ? Color.Lerp(beamColor, Color.white, 0.45f) : beamColor;
            beam.startColor = c;
            beam.endColor = c;

            // A slight shimmer in width so a held beam reads as live energy.
            float shimmer = 1f + Mathf.Sin(Time.time * 30f) * 0.15f;
            beam.startWidth = beamWidth * shimmer;
            beam.endWidth = beamWidth * 0.6f * shimmer;
            beamVisibleUntil = Time.time + 0.1f;
        }

        private LineRenderer CreateBeam()
        {
            var go = new GameObject("Laser Beam", typeof(LineRenderer));
            go.transform.SetParent(transform, false);

            var line = go.GetComponent<LineRenderer>();
            line.sharedMaterial = sharedMaterial;
            line.positionCount = 2;
            line.useWorldSpace = true;
            line.numCapVertices = 4; // slightly rounded ends sell the "energy" look
            line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows = false;
            line.enabled = false;
            return line;
        }

        private void OnDestroy()
        {
            if (sharedMaterial != null) Destroy(sharedMaterial);
        }

        private void OnShotFired(Vector3 from, Vector3 to, bool hitPlayer)
        {
            if (pool.Count == 0) return;

            LineRenderer line = pool[next];
            expiry[next] = Time.time + lifetime;
            next = (next + 1) % pool.Count;

            line.SetPosition(0, from);
            line.SetPosition(1, to);
            line.startColor = startColor;
            line.endColor = hitPlayer ? startColor : endColor;
            line.enabled = true;
        }

        private void Update()
        {
            if (beam != null && beam.enabled && Time.time > beamVisibleUntil) beam.enabled = false;

            for (int i = 0; i < pool.Count; i++)
            {
                if (!pool[i].enabled) continue;

                float left = expiry[i] - Time.time;
                if (left <= 0f)
                {
                    pool[i].enabled = false;
                    continue;
                }

                float t = Mathf.Clamp01(left / lifetime);
                Color c = startColor;
                c.a *= t;
                pool[i].startColor = c;
            }
        }
    }
}
