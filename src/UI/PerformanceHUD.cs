using UnityEngine;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// The frame-rate counter in the top right corner, shown while SHOW FPS is on. It makes
    /// itself once, on the way into the first scene, and lives through every scene after.
    /// </summary>
    public class PerformanceHUD : MonoBehaviour
    {
        private const string EnabledKey = "wr.showFps";

        // Frames are counted over this many seconds, so the number is readable rather than
        // flickering every frame.
        private const float SampleSeconds = 0.5f;

        private HudLabel label;
        private int frames;
        private float elapsed;

        /// <summary>Read from PlayerPrefs on every access, like the other settings; SettingsPanel saves it.</summary>
        public static bool Enabled
        {
            get => PlayerPrefs.GetInt(EnabledKey, 0) == 1;
            set => PlayerPrefs.SetInt(EnabledKey, value ? 1 : 0);
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Create()
        {
            var hud = new GameObject("Performance HUD");
            DontDestroyOnLoad(hud);
            hud.AddComponent<PerformanceHUD>();
        }

        private void Awake()
        {
            var root = new GameObject("FPS Canvas", typeof(Canvas), typeof(CanvasScaler));
            root.transform.SetParent(transform, false);
            var canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 600; // over everything but the boot splash
            var scaler = root.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            label = HudLabel.Create(root.transform, "FPS", 22, HudAlign.Center, Color.white);
            RectTransform rt = label.RectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 1f);
            rt.sizeDelta = new Vector2(200f, 34f);
            rt.anchoredPosition = new Vector2(-24f, -16f);
            label.AlignRight();
            label.Enabled = false;
        }

        private void Update()
        {
            // Counted even while hidden, so the number is ready the moment it is switched on.
            frames++;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed >= SampleSeconds)
            {
                label.Text = $"{Mathf.RoundToInt(frames / elapsed)} FPS";
                frames = 0;
                elapsed = 0f;
            }

            label.Enabled = Enabled && !string.IsNullOrEmpty(label.Text);
        }
    }
}
