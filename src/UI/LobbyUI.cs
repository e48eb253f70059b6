/*
 * Builds a top-centred lobby panel in Awake: a status line, the player count, a thin progress bar,
 * a countdown and a fixed hint. After that it only rewrites the panel from LobbyController's
 * static events. Awake runs before OnEnable, so every label and the fill exist before any handler
 * can fire, and the handlers are removed again on disable. Population updates drive both the count
 * text and the bar width, while countdown and status updates each touch only their own label.
 */
using UnityEngine;
using UnityEngine.UI;
using DradeNor.Networking;

namespace DradeNor.UI
{
    /// <summary>
    /// The lobby's presentation: how full the match is, how long until it begins, and what the
    /// lobby is waiting on.
    /// </summary>
    /// <remarks>
    /// Everything here is fed by <c>LobbyController</c>'s events.
    /// </remarks>
    public class LobbyUI : MonoBehaviour
    {
        [SerializeField] private Color accentColor = new Color(0.25f, 0.95f, 0.6f);

        private HudLabel statusLabel;
        private HudLabel countLabel;
        private HudLabel countdownLabel;
        private Image fill;

        private int players;
        /// <summary>
        /// Starts at 8 so the count reads "0 / 8" until the first population event replaces it.
        /// </summary>
        private int capacity = 8;

        private void Awake() => Build();

        private void OnEnable()
        {
            LobbyController.PopulationChanged += OnPopulationChanged;
            LobbyController.CountdownChanged += OnCountdownChanged;
            LobbyController.StatusChanged += OnStatusChanged;
        }

        private void OnDisable()
        {
            LobbyController.PopulationChanged -= OnPopulationChanged;
            LobbyController.CountdownChanged -= OnCountdownChanged;
            LobbyController.StatusChanged -= OnStatusChanged;
        }

        private void OnPopulationChanged(int count, int max)
        {
            players = count;
            // Floored at 1 so the division below is never by zero; a max of 0 shows as "/ 1".
            capacity = Mathf.Max(1, max);

            countLabel.Text = $"{players} / {capacity}";
            // The fill's offsets are zero, so its right anchor alone sets its width. For example,
            // 3 of 8 gives 0.375, or 157.5 of the bar's 420 units, and Clamp01 holds an over-full
            // lobby at a full bar.
            fill.rectTransform.anchorMax = new Vector2(Mathf.Clamp01(players / (float)capacity), 1f);
        }

        private void OnCountdownChanged(float seconds)
        {
            // A negative value blanks the countdown, which is also how it starts after Build.
            if (seconds < 0f)
            {
                countdownLabel.Text = string.Empty;
                return;
            }

            // Rounded up, so 2.1 seconds reads 3 and any fraction above zero reads at least 1.
            countdownLabel.Text = $"STARTING IN {Mathf.CeilToInt(seconds)}";
        }

        private void OnStatusChanged(string status)
        {
            statusLabel.Text = status;
        }

        private void Build()
        {
            var go = new GameObject("Lobby Canvas", typeof(Canvas), typeof(CanvasScaler));
            go.transform.SetParent(transform, false);

            var canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            var scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            // Each label hangs from the top centre, and y is how far its top edge sits below the
            // screen's top edge, in reference units.
            statusLabel = TopCentred(go.transform, "Status", 24, -20f, new Color(1f, 1f, 1f, 0.85f));
            statusLabel.Text = "CONNECTING…";

            countLabel = TopCentred(go.transform, "Count", 56, -46f, accentColor);
            countLabel.Text = $"0 / {capacity}";

            // A plain bar: a faint background Image with a fill Image stretched inside it
            var barGo = new GameObject("Bar", typeof(RectTransform), typeof(Image));
            barGo.transform.SetParent(go.transform, false);
            RectTransform bar = barGo.GetComponent<RectTransform>();
            // The bar is anchored at the top centre, 420 by 10 units, with its top 116 units below
            // the screen edge.
            bar.anchorMin = bar.anchorMax = new Vector2(0.5f, 1f);
            bar.pivot = new Vector2(0.5f, 1f);
            bar.sizeDelta = new Vector2(420f, 10f);
            bar.anchoredPosition = new Vector2(0f, -116f);
            barGo.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.15f);

            var fillGo = new GameObject("Fill", typeof(RectTransform), typeof(Image));
            fillGo.transform.SetParent(bar, false);
            RectTransform rect = fillGo.GetComponent<RectTransform>();
            // The fill runs from the bar's left edge to anchorMax.x with zero offsets, so it
            // starts empty until OnPopulationChanged widens it.
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = new Vector2(0f, 1f);
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            fill = fillGo.GetComponent<Image>();
            fill.color = accentColor;

            countdownLabel = TopCentred(go.transform, "Countdown", 30, -134f, Color.white);
            countdownLabel.Text = string.Empty;

            HudLabel hint = TopCentred(go.transform, "Hint", 24, -180f, Color.white);
            hint.Text = "WARM UP HERE — THE MATCH BEGINS WITH A DROP";
        }

        /// <summary>
        /// Creates a centred label 1400 units wide and fontSize·1.8 tall (100.8 for the 56-point
        /// count), with its top edge y units below the top of the screen.
        /// </summary>
        private static HudLabel TopCentred(Transform parent, string name, int fontSize, float y, Color color)
        {
            HudLabel label = HudLabel.Create(parent, name, fontSize, HudAlign.Center, color);
            RectTransform rect = label.RectTransform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.sizeDelta = new Vector2(1400f, fontSize * 1.8f);
            rect.anchoredPosition = new Vector2(0f, y);
            return label;
        }
    }
}
