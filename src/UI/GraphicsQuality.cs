using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace DradeNor.UI
{
    /// <summary>
    /// Render-quality tiers. The preset trades resolution, shadow distance, model detail (LOD) and
    /// detail draw distance for raw frame rate. The choice survives relaunches.
    /// </summary>
    public static class GraphicsQuality
    {
        private const string Key = "wr.quality";

        private struct Preset
        {
            public float RenderScale;
            public float ShadowDistance;
            public int ShadowCascades;
            public float LodBias;
            public float DetailDistance;
        }

        // 0 Low (fastest) · 1 Medium (default) · 2 High (full quality)
        private static readonly Preset[] Presets =
        {
            new Preset { RenderScale = 0.65f, ShadowDistance = 0f, ShadowCascades = 1, LodBias = 0.6f, DetailDistance = 160f },
            new Preset { RenderScale = 0.85f, ShadowDistance = 35f, ShadowCascades = 2, LodBias = 1.0f, DetailDistance = 260f },
            new Preset { RenderScale = 1.00f, ShadowDistance = 55f, ShadowCascades = 4, LodBias = 1.5f, DetailDistance = 420f },
        };

        public static event System.Action Changed;

        public static QualityPreset Current
        {
            // A missing key reads as Medium, and a stored number outside 0..2 is clamped to the
            // nearest tier, so enum values must match the Presets index order.
            get => (QualityPreset)Mathf.Clamp(PlayerPrefs.GetInt(Key, (int)QualityPreset.Medium), 0, Presets.Length - 1);
            private set { PlayerPrefs.SetInt(Key, (int)value); PlayerPrefs.Save(); }
        }

        /// <summary>Detail draw distance of the current tier.</summary>
        public static float DetailDistance => Presets[(int)Current].DetailDistance;
        public static string CurrentName => Current switch { QualityPreset.Low => "LOW", QualityPreset.High => "HIGH", _ => "MEDIUM" };

        /// <summary>
        /// Stepping past either end stays there but still reapplies; for example, +1 from High
        /// keeps High.
        /// </summary>
        public static void Step(int direction) => Apply((QualityPreset)Mathf.Clamp((int)Current + direction, 0, Presets.Length - 1));

        public static void Apply(QualityPreset preset)
        {
            // The value must be saved first, because ApplySaved reads the tier back from
            // PlayerPrefs.
            Current = preset;
            ApplySaved();
        }

        /// <summary>Push the persisted tier out to the renderer. Called whenever the setting changes.</summary>
        public static void ApplySaved()
        {
            Preset p = Presets[(int)Current];

            QualitySettings.lodBias = p.LodBias;          // coarser model LODs at lower tiers

            if (GraphicsSettings.currentRenderPipeline is UniversalRenderPipelineAsset urp)
            {
                urp.renderScale = p.RenderScale;          // render the 3D view below native, then upscale (biggest GPU win)
                urp.shadowDistance = p.ShadowDistance;
                urp.shadowCascadeCount = Mathf.Clamp(p.ShadowCascades, 1, 4);

                // Listeners hear of a change only while a URP asset is active, although lodBias is
                // set either way.
                Changed?.Invoke();
            }
        }
    }
}
