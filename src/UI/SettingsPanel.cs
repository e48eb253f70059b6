/*
 * Builds a pause-menu settings panel under a given canvas and keeps most choices in PlayerPrefs,
 * applying them to audio volume, screen mode and graphics quality. Each row pairs left and right
 * arrow buttons with a value label. An arrow calls a step or toggle method that stores or applies
 * the new value, then calls Refresh, which rewrites every value label and saves PlayerPrefs. The
 * static Sensitivity and InvertY read PlayerPrefs on each access, so other code can use them
 * without a panel instance. The panel starts hidden, and Toggle shows it, refreshes it and moves
 * menu focus into it.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DradeNor.Networking;

namespace DradeNor.UI
{
    /// <summary>
    /// Pause-menu settings: volume, voice chat, look controls, display, quality and FPS counter.
    /// </summary>
    public class SettingsPanel
    {
        /// <summary>
        /// The static readers, ApplySaved, the step methods and Refresh all share these keys, so
        /// renaming one stops values saved under the old key from being read.
        /// </summary>
        private const string VolumeKey = "wr.volume";
        private const string SensitivityKey = "wr.sensitivity";
        private const string InvertKey = "wr.invertY";
        private const string FullscreenKey = "wr.fullscreen";

        private readonly GameObject root;
        private readonly Color accent;

        private HudLabel volumeValue;
        private HudLabel micValue;
        private HudLabel voiceValue;
        private HudLabel sensitivityValue;
        private HudLabel invertValue;
        private HudLabel fullscreenValue;
        private HudLabel qualityValue;
        private HudLabel fpsValue;

        /// <summary>
        /// The value is read on each access with a default of 1, so a value stored by
        /// StepSensitivity reaches every caller at once.
        /// </summary>
        public static float Sensitivity => PlayerPrefs.GetFloat(SensitivityKey, 1f);
        public static bool InvertY => PlayerPrefs.GetInt(InvertKey, 0) == 1;

        /// <summary>
        /// These defaults (0.8 volume, fullscreen on) match the ones in StepVolume,
        /// ToggleFullscreen and Refresh, so the value shown agrees with the value applied before
        /// anything has been saved.
        /// </summary>
        public static void ApplySaved()
        {
            AudioListener.volume = PlayerPrefs.GetFloat(VolumeKey, 0.8f);
            SetFullscreen(PlayerPrefs.GetInt(FullscreenKey, 1) == 1);
            GraphicsQuality.ApplySaved();
        }

        public SettingsPanel(Transform canvas, Color accentColor)
        {
            accent = accentColor;
            ApplySaved();

            root = new GameObject("Settings Panel", typeof(RectTransform), typeof(Image));
            root.transform.SetParent(canvas, false);
            RectTransform panel = root.GetComponent<RectTransform>();
            panel.anchorMin = panel.anchorMax = new Vector2(0.5f, 0.5f);
            panel.sizeDelta = new Vector2(760f, 770f);
            panel.anchoredPosition = new Vector2(120f, 0f);
            root.GetComponent<Image>().color = new Color(0.05f, 0.06f, 0.09f, 0.97f);

            HudLabel title = HudLabel.Create(panel, "Title", 40, HudAlign.Center, accent);
            RectTransform titleRt = title.RectTransform;
            titleRt.anchorMin = new Vector2(0f, 1f);
            titleRt.anchorMax = new Vector2(1f, 1f);
            titleRt.pivot = new Vector2(0.5f, 1f);
            titleRt.sizeDelta = new Vector2(0f, 70f);
            titleRt.anchoredPosition = new Vector2(0f, -24f);
            title.Text = "SETTINGS";

            // The row index sets each row's vertical position in BuildRow, so the order of these
            // calls is the top-to-bottom order on screen.
            int row = 0;
            BuildRow(panel, row++, "VOLUME", out volumeValue,
                () => StepVolume(-0.1f), () => StepVolume(0.1f));
            // The two voice rows, invert, fullscreen and FPS have only two states, so both arrows
            // call the same toggle.
            BuildRow(panel, row++, "MY MICROPHONE", out micValue,
                ToggleMicrophone, ToggleMicrophone);
            BuildRow(panel, row++, "HEAR OTHERS", out voiceValue,
                ToggleOthers, ToggleOthers);
            BuildRow(panel, row++, "SENSITIVITY", out sensitivityValue,
                () => StepSensitivity(-0.1f), () => StepSensitivity(0.1f));
            BuildRow(panel, row++, "INVERT LOOK", out invertValue,
                ToggleInvert, ToggleInvert);
            BuildRow(panel, row++, "FULLSCREEN", out fullscreenValue,
                ToggleFullscreen, ToggleFullscreen);
            BuildRow(panel, row++, "QUALITY", out qualityValue,
                () => StepQuality(-1), () => StepQuality(1));
            BuildRow(panel, row++, "SHOW FPS", out fpsValue,
                ToggleFps, ToggleFps);

            BuildCloseButton(panel);
            // Refresh writes to every value label, so it must run after all BuildRow calls have
            // filled them.
            Refresh();
            root.SetActive(false);
        }

        /// <summary>
        /// Close and IsOpen check root for null, but Toggle does not.
        /// </summary>
        public bool IsOpen => root != null && root.activeSelf;
        public void Close()
        {
            if (root != null) root.SetActive(false);
        }

        public void Toggle()
        {
            root.SetActive(!root.activeSelf);
            // Labels are refreshed only when the panel opens, because voice connection and mute
            // state can change while it is hidden.
            if (root.activeSelf)
            {
                Refresh();
                MenuNavigator.FocusInside(root.transform);
            }
        }

        private void StepVolume(float delta)
        {
            // Clamp01 keeps the volume in 0 to 1. Example: a stored 0.95 plus 0.1 gives 1.05,
            // which clamps to 1 and shows as 100%.
            float volume = Mathf.Clamp01(PlayerPrefs.GetFloat(VolumeKey, 0.8f) + delta);
            PlayerPrefs.SetFloat(VolumeKey, volume);
            AudioListener.volume = volume;
            Refresh();
        }

        private void StepSensitivity(float delta)
        {
            // Example: 0.2 minus 0.1 gives 0.1, which clamps back to the 0.2 floor; the ceiling is
            // 3.0.
            float sensitivity = Mathf.Clamp(Sensitivity + delta, 0.2f, 3.0f);
            PlayerPrefs.SetFloat(SensitivityKey, sensitivity);
            Refresh();
        }

        private void ToggleMicrophone()
        {
            VivoxProximityVoice voice = VivoxProximityVoice.Instance;
            // With no voice instance the press does nothing, and the label keeps showing a dash.
            if (voice == null) return;
            voice.SetSelfMuted(!voice.IsSelfMuted);
            Refresh();
        }

        private void ToggleOthers()
        {
            VivoxProximityVoice voice = VivoxProximityVoice.Instance;
            if (voice == null) return;
            voice.SetOthersMuted(!voice.AreOthersMuted);
            Refresh();
        }

        private void ToggleInvert()
        {
            PlayerPrefs.SetInt(InvertKey, InvertY ? 0 : 1);
            Refresh();
        }

        private void ToggleFullscreen()
        {
            // The stored flag is inverted, and a missing key counts as 1, so the first press on a
            // fresh install switches to windowed.
            bool on = PlayerPrefs.GetInt(FullscreenKey, 1) != 1;
            PlayerPrefs.SetInt(FullscreenKey, on ? 1 : 0);
            SetFullscreen(on);
            Refresh();
        }

        private static void SetFullscreen(bool fullscreen)
        {
            if (fullscreen)
            {
                Resolution r = Screen.currentResolution;
                Screen.SetResolution(r.width, r.height, FullScreenMode.FullScreenWindow);
            }
            else
            {
                // The window gets 75% of the current resolution in each dimension. Example: 1920
                // by 1080 gives 1440 by 810.
                int w = Mathf.RoundToInt(Screen.currentResolution.width * 0.75f);
                int h = Mathf.RoundToInt(Screen.currentResolution.height * 0.75f);
                Screen.SetResolution(w, h, FullScreenMode.Windowed);
            }
        }

        private void ToggleFps()
        {
            PerformanceHUD.Enabled = !PerformanceHUD.Enabled;
            Refresh();
        }

        private void StepQuality(int delta)
        {
            GraphicsQuality.Step(delta);
            Refresh();
        }

        private void Refresh()
        {
            // The stored fraction is shown as a rounded percentage. Example: 0.8 gives 80%.
            volumeValue.Text = $"{Mathf.RoundToInt(PlayerPrefs.GetFloat(VolumeKey, 0.8f) * 100f)}%";
            sensitivityValue.Text = Sensitivity.ToString("0.0");
            invertValue.Text = InvertY ? "ON" : "OFF";
            fullscreenValue.Text = PlayerPrefs.GetInt(FullscreenKey, 1) == 1 ? "ON" : "OFF";
            qualityValue.Text = GraphicsQuality.CurrentName;
            fpsValue.Text = PerformanceHUD.Enabled ? "ON" : "OFF";

            VivoxProximityVoice voice = VivoxProximityVoice.Instance;
            // A dash is shown whenever there is no voice instance or it is not connected, whatever
            // its mute flags say.
            bool connected = voice != null && voice.IsConnected;
            micValue.Text = !connected ? "—" : (voice.IsSelfMuted ? "MUTED" : "ON");
            voiceValue.Text = !connected ? "—" : (voice.AreOthersMuted ? "MUTED" : "ON");
            // Every refresh saves, so each change is written out at once, and so is each opening
            // of the panel.
            PlayerPrefs.Save();
        }

        private void BuildRow(RectTransform parent, int index, string label, out HudLabel value,
            UnityEngine.Events.UnityAction onLeft, UnityEngine.Events.UnityAction onRight)
        {
            // Rows are 70 units apart, starting 120 below the top. Row 0 sits at -120 and row 7 at
            // -610, which leaves room above the close button at the bottom of the 770-unit panel.
            float y = -120f - index * 70f;

            HudLabel title = HudLabel.Create(parent, label, 26, HudAlign.Center, Color.white);
            RectTransform t = title.RectTransform;
            t.anchorMin = t.anchorMax = new Vector2(0f, 1f);
            t.pivot = new Vector2(0f, 1f);
            t.sizeDelta = new Vector2(320f, 50f);
            t.anchoredPosition = new Vector2(48f, y);
            title.AlignLeft();
            title.Text = label;

            // The arrows and value are anchored to the top-right corner. The left arrow spans x
            // -296 to -250, the value -250 to -90 and the right arrow -86 to -40, so they sit side
            // by side without overlapping.
            CreateArrow(parent, label + " Left", "<", new Vector2(-250f, y), onLeft);

            value = HudLabel.Create(parent, label + " Value", 26, HudAlign.Center, accent);
            RectTransform vt = value.RectTransform;
            vt.anchorMin = vt.anchorMax = new Vector2(1f, 1f);
            vt.pivot = new Vector2(1f, 1f);
            vt.sizeDelta = new Vector2(160f, 50f);
            vt.anchoredPosition = new Vector2(-90f, y);

            CreateArrow(parent, label + " Right", ">", new Vector2(-40f, y), onRight);
        }

        private void CreateArrow(RectTransform parent, string name, string glyph, Vector2 position,
            UnityEngine.Events.UnityAction onClick)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(1f, 1f);
            rt.sizeDelta = new Vector2(46f, 46f);
            rt.anchoredPosition = position;

            Image bg = go.GetComponent<Image>();
            bg.color = new Color(0.25f, 0.27f, 0.32f, 0.95f);
            Button button = go.GetComponent<Button>();
            // Setting targetGraphic makes the button tint its background image on hover and press.
            button.targetGraphic = bg;
            button.onClick.AddListener(onClick);

            HudLabel label = HudLabel.Create(rt, "Label", 24, HudAlign.Center, Color.white);
            RectTransform lt = label.RectTransform;
            lt.anchorMin = Vector2.zero;
            lt.anchorMax = Vector2.one;
            // Zero offsets with full-stretch anchors make the glyph label fill the whole button.
            lt.offsetMin = lt.offsetMax = Vector2.zero;
            label.Text = glyph;
        }

        private void BuildCloseButton(RectTransform parent)
        {
            GameObject go = new GameObject("Close", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0.5f, 0f);
            rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.sizeDelta = new Vector2(240f, 52f);
            rt.anchoredPosition = new Vector2(0f, 28f);
            go.GetComponent<Image>().color = accent;
            // The close button calls Toggle. It can only be clicked while the panel is visible, so
            // a click hides the panel.
            go.GetComponent<Button>().onClick.AddListener(Toggle);

            HudLabel label = HudLabel.Create(rt, "Label", 24, HudAlign.Center, new Color(0.05f, 0.12f, 0.08f));
            RectTransform lt = label.RectTransform;
            lt.anchorMin = Vector2.zero;
            lt.anchorMax = Vector2.one;
            lt.offsetMin = lt.offsetMax = Vector2.zero;
            label.Text = "CLOSE";
        }
    }
}
