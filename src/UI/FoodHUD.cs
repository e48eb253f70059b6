/*
 * Builds a bar at the bottom centre of the screen in Awake. Every frame it eases the bar's fill
 * toward the local player's normalised stored food and writes an ammo readout above it. A static
 * shot-denied event from PlayerShooter only resets a timer, and Update reads that timer to blend
 * the fill colour toward emptyColor while it runs. The fill rect, its Image and the label are
 * created once by Build and reused by Update, which returns early until the fill exists.
 */
using DradeNor.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// The battle-royale readout: the bar fills with stored food, which doubles as ammo.
    /// The label shows the live bullet count against capacity, and the bar flashes when a
    /// shot is denied.
    /// </summary>
    public class FoodHUD : MonoBehaviour
    {
        [Header("Layout")]
        [SerializeField] private Vector2 size = new Vector2(380f, 30f);
        [SerializeField] private float bottomMargin = 48f;
        [SerializeField] private int fontSize = 26;

        [Header("Colour")]
        [SerializeField] private Color backgroundColor = new Color(0f, 0f, 0f, 0.45f);
        [SerializeField] private Color fillColor  = new Color(0.45f, 0.85f, 0.35f, 0.95f);
        [SerializeField] private Color emptyColor = new Color(0.85f, 0.30f, 0.25f, 0.95f);
        [SerializeField] private Color textColor = Color.white;
        [Tooltip("Dark outline behind the text, so it reads over sky, sand or grass.")]
        [SerializeField] private Color textOutlineColor = new Color(0f, 0f, 0f, 0.90f);

        [Header("Feel")]
        [Tooltip("How quickly the bar chases the real value.")]
        [SerializeField] private float fillSmoothing = 12f;
        [Tooltip("Seconds the bar flashes when you shoot with nothing left.")]
        [SerializeField] private float denyFlashTime = 0.25f;

        private RectTransform fillRect;
        private Image fillImage;
        private HudLabel label;

        /// <summary>
        /// Smoothed fill fraction that is actually drawn. It lags the target so changes in stored
        /// food animate instead of jumping.
        /// </summary>
        private float displayedFill;
        /// <summary>
        /// Seconds of deny flash left. Each denied shot sets it back to denyFlashTime, so a denial
        /// during a flash restarts the flash rather than lengthening it.
        /// </summary>
        private float denyFlashRemaining;

        private void Awake() => Build();

        /// <summary>
        /// ShotDenied is reached through the type, so the handler is removed on disable to keep a
        /// disabled or destroyed HUD from being called.
        /// </summary>
        private void OnEnable() => PlayerShooter.ShotDenied += OnShotDenied;
        private void OnDisable() => PlayerShooter.ShotDenied -= OnShotDenied;

        private void OnShotDenied() => denyFlashRemaining = denyFlashTime;

        private void Update()
        {
            PlayerSize player = PlayerSize.Local;
            // With no local player, or one whose network Object is missing or not valid, the bar
            // drains toward zero and the label goes blank.
            bool hasPlayer = player != null && player.Object != null && player.Object.IsValid;

            if (fillRect == null) return;

            float targetFill = hasPlayer ? player.StoredFoodNormalized : 0f;
            // Exponential easing whose step fraction 1 - e^(-fillSmoothing·dt) depends on elapsed
            // time, not frame count. At the default 12 and 60 fps the step is about 0.18, and a
            // jump from 0 to 1 is about 98% closed after a third of a second.
            displayedFill = Mathf.Lerp(
                displayedFill,
                targetFill,
                1f - Mathf.Exp(-fillSmoothing * Time.deltaTime));

            // The fill is pivoted at its left edge, so only its width changes; a value of 0.5 at
            // the default 380 width draws 190 units.
            fillRect.sizeDelta = new Vector2(size.x * displayedFill, size.y);

            if (denyFlashRemaining > 0f)
            {
                denyFlashRemaining -= Time.deltaTime;
            }

            // PingPong over Time.time·8 swings between fillColor and emptyColor once every quarter
            // second, so the default 0.25 s flash shows one full swing.
            fillImage.color = denyFlashRemaining > 0f
                ? Color.Lerp(fillColor, emptyColor, Mathf.PingPong(Time.time * 8f, 1f))
                : fillColor;

            label.Text = hasPlayer ? DescribeAmmo(player) : string.Empty;
        }

        private static string DescribeAmmo(PlayerSize player)
        {
            // A player without a PlayerShooter component counts as cost 0 and takes the unlimited
            // branch.
            float cost = player.TryGetComponent(out PlayerShooter shooter) ? shooter.ShotCost : 0f;

            // Shots that cost nothing never run out.
            if (cost <= 0f)
            {
                return "BULLETS  ∞";
            }

            // Both counts round down, so partial shots are not shown. With StoredFood 7.5, MaxSize
            // 20, StartSize 4 and cost 2, bullets is 3 and capacity is (20 - 4) / 2 = 8, giving
            // "ENERGY  3 / 8".
            int bullets = Mathf.FloorToInt(player.StoredFood / cost);
            int capacity = Mathf.FloorToInt((player.MaxSize - player.StartSize) / cost);

            return $"ENERGY  {bullets} / {capacity}";
        }

        private void Build()
        {
            var canvasGo = new GameObject("Food HUD Canvas", typeof(Canvas), typeof(CanvasScaler));
            canvasGo.transform.SetParent(transform, false);
            var canvas = canvasGo.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 99;

            var scaler = canvasGo.GetComponent<CanvasScaler>();
            // Sizes are in reference units at 1920×1080, and a match of 0.5 weights screen width
            // and height equally.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            RectTransform bg = CreateImage(canvasGo.transform, "Background", backgroundColor);
            // Anchored and pivoted at the bottom centre, so bottomMargin lifts the bar straight up
            // from the screen edge.
            bg.anchorMin = bg.anchorMax = new Vector2(0.5f, 0f);
            bg.pivot = new Vector2(0.5f, 0f);
            bg.sizeDelta = size;
            bg.anchoredPosition = new Vector2(0f, bottomMargin);

            fillRect = CreateImage(bg, "Fill", fillColor);
            // The fill is anchored at the background's bottom-left corner and starts at zero
            // width, so it grows rightward as displayedFill rises.
            fillRect.anchorMin = fillRect.anchorMax = new Vector2(0f, 0f);
            fillRect.pivot = new Vector2(0f, 0f);
            fillRect.sizeDelta = new Vector2(0f, size.y);
            fillRect.anchoredPosition = Vector2.zero;
            fillImage = fillRect.GetComponent<Image>();

            // HudLabel uses TextMeshPro when a default font is set up and falls back
            // to a plain Unity Text, so the HUD never goes dark.
            label = HudLabel.Create(bg, "Label", fontSize, HudAlign.LowerCenter, textColor);
            // The label is stretched across the bar's top edge with its bottom pivot on it and is
            // fontSize + 10 tall (36 at the default 26). It is then raised 6 units so the text
            // clears the bar.
            RectTransform labelRect = label.RectTransform;
            labelRect.anchorMin = new Vector2(0f, 1f);
            labelRect.anchorMax = new Vector2(1f, 1f);
            labelRect.pivot = new Vector2(0.5f, 0f);
            labelRect.offsetMin = Vector2.zero;
            labelRect.offsetMax = new Vector2(0f, fontSize + 10f);
            labelRect.anchoredPosition = new Vector2(0f, 6f);
        }

        private RectTransform CreateImage(Transform parent, string pieceName, Color color)
        {
            var go = new GameObject(pieceName, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);

            var image = go.GetComponent<Image>();
            image.color = color;
            // Turned off so the bar pieces do not catch pointer raycasts meant for other UI.
            image.raycastTarget = false;

            return go.GetComponent<RectTransform>();
        }
    }
}
