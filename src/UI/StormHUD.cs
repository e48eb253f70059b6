/*
 * Builds a screen-space canvas in Awake holding a full-screen burn vignette and two labels, then
 * drives them each frame from the FireStorm's timer, closing state and radius. Update finds the
 * storm and clears the timer while it is missing or not ready. It raises banners when closing
 * begins and once per calm phase as the time runs down, then sets the timer text and colour.
 * StageChanged events reset the same warning flag and share bannerRemaining with Update, which
 * fades the banner out. Build must run before Update, since it creates the labels Update writes
 * to.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// The countdown timer at the top of the screen — and the urgency around it.
    ///
    /// What it shows
    /// The seconds until the fire next moves, so a player can see the storm coming.
    /// Nothing else changes its meaning: it reads the FireStorm's own timer, so the
    /// number and the storm agree exactly.
    ///
    /// Where it comes from
    /// FireStorm.Instance, or failing that a search. Stage changes arrive through
    /// FireStorm.StageChanged; everything else is read in Update.
    /// </summary>
    public class StormHUD : MonoBehaviour
    {
        [Header("Layout")]
        [SerializeField] float topMargin = 18f;
        [SerializeField] int timerFontSize = 26;
        [SerializeField] int bannerFontSize = 44;

        [Header("Colour")]
        [SerializeField] Color calmColor = new Color(1f, 0.85f, 0.4f);
        [SerializeField] Color closingColor = new Color(1f, 0.4f, 0.15f);
        [SerializeField] Color dangerColor = new Color(1f, 0.25f, 0.2f);

        [Header("Burning overlay")]
        [Tooltip("Red vignette over the screen while you're caught in the fire.")]
        [SerializeField] Color burnColor = new Color(0.8f, 0.05f, 0f);
        /// <summary>
        /// Peak overlay alpha before the pulse scales it, so with 0.75 and a pulse between 0.3 and
        /// 1.0 the target swings between about 0.225 and 0.75.
        /// </summary>
        [Range(0f, 1f), SerializeField] float burnStrength = 0.75f;
        [Tooltip("How fast the overlay pulses while burning.")]
        [SerializeField] float burnPulseSpeed = 2.5f;

        [Header("Banner")]
        [Tooltip("Seconds the stage banner stays on screen.")]
        [SerializeField] float bannerTime = 3.5f;
        [Tooltip("Warn this long before the fire starts closing.")]
        [SerializeField] float warnBefore = 30f;

        HudLabel timerLabel;
        HudLabel bannerLabel;
        Image burnOverlay;

        // Cached so GameAudio isn't looked up on every warning.
        Gameplay.GameAudio audioCache;

        /// <summary>
        /// Seconds the banner has left, which also serves as its alpha during the final second.
        /// </summary>
        float bannerRemaining;
        /// <summary>
        /// Cleared by a stage change and by closing ending, so the next calm phase can warn again.
        /// </summary>
        bool warnedThisPhase;
        /// <summary>
        /// Starts false, so a storm that is already closing on its first ready frame still shows
        /// the closing banner.
        /// </summary>
        bool wasClosing;

        void Awake() => Build();

        /// <summary>
        /// The event is static, so the handler is removed on disable to stop it reaching a disabled
        /// HUD.
        /// </summary>
        void OnEnable() => Gameplay.FireStorm.StageChanged += OnStageChanged;
        void OnDisable() => Gameplay.FireStorm.StageChanged -= OnStageChanged;

        void OnStageChanged(int stage)
        {
            warnedThisPhase = false;
            // The stage arrives zero-based, so stage 0 shows as "STORM STAGE 1".
            ShowBanner($"STORM STAGE {stage + 1}", closingColor);
        }

        void Update()
        {
            // The search fallback runs again every frame while Instance is null.
            Gameplay.FireStorm storm = Gameplay.FireStorm.Instance != null
                ? Gameplay.FireStorm.Instance
                : FindAnyObjectByType<Gameplay.FireStorm>();

            if (storm == null || !storm.IsReady)
            {
                // UpdateBurnOverlay and UpdateBanner are skipped on this path, so the overlay and
                // banner hold their last state until the storm is ready.
                timerLabel.Text = string.Empty;
                return;
            }

            float remaining = storm.PhaseTimeRemaining;
            bool closing = storm.IsClosing;

            // Acts only on the frame IsClosing flips, not while it stays the same.
            if (closing != wasClosing)
            {
                wasClosing = closing;
                if (closing) ShowBanner("THE FIRE IS CLOSING IN", closingColor);
                else warnedThisPhase = false;
            }

            // For example, with warnBefore 30 and 29.2 s remaining, the banner reads "FIRE CLOSES
            // IN 30s".
            if (!closing && !warnedThisPhase && remaining > 0f && remaining <= warnBefore)
            {
                warnedThisPhase = true;
                ShowBanner($"FIRE CLOSES IN {Mathf.CeilToInt(remaining)}s", calmColor);

                // If no GameAudio is found, the search is repeated at the next warning.
                if (audioCache == null) audioCache = FindAnyObjectByType<Gameplay.GameAudio>();
                if (audioCache != null) audioCache.PlayStormWarning();
            }

            timerLabel.Text = closing
                ? $"FIRE CLOSING   {FormatTime(remaining)}"
                : storm.NextCircleVisible
                    ? $"GET TO THE CIRCLE   {FormatTime(remaining)}"
                    : $"STORM FORMING   {FormatTime(remaining)}";
            timerLabel.Color = closing ? closingColor : calmColor;

            // Being outside overrides the text and colour set just above.
            bool outside = storm.HasStarted && IsLocalPlayerOutside(storm);

            if (outside)
            {
                // The flash rises from 0 to 1 in a third of a second and falls back, and the Lerp
                // moves the colour at most halfway to white.
                float flash = Mathf.PingPong(Time.time * 3f, 1f);
                timerLabel.Text = "GET TO THE SAFE ZONE";
                timerLabel.Color = Color.Lerp(dangerColor, Color.white, flash * 0.5f);
            }

            UpdateBurnOverlay(outside);
            UpdateBanner();
        }

        static bool IsLocalPlayerOutside(Gameplay.FireStorm storm)
        {
            Gameplay.PlayerSize local = Gameplay.PlayerSize.Local;
            if (local == null || local.IsEliminated) return false;

            // Height is dropped so only horizontal distance counts; an offset of (30, 10, 40)
            // becomes 50, which is compared to the radius.
            Vector3 offset = local.transform.position - storm.Center;
            offset.y = 0f;
            return offset.magnitude > storm.CurrentRadius;
        }

        static string FormatTime(float seconds)
        {
            // Negative times show as 0:00, and 125.7 s shows as 2:05.
            seconds = Mathf.Max(0f, seconds);
            int minutes = Mathf.FloorToInt(seconds / 60f);
            int secs = Mathf.FloorToInt(seconds % 60f);
            return $"{minutes}:{secs:00}";
        }

        // ---------------------------------------------------------------------
        // Burning overlay
        // ---------------------------------------------------------------------

        void UpdateBurnOverlay(bool burning)
        {
            if (burnOverlay == null) return;

            // A pulse, so the edge of the screen reads as fire rather than as a tint.
            float pulse = 0.65f + Mathf.Sin(Time.time * burnPulseSpeed * Mathf.PI) * 0.35f;
            // The sine has a period of 2 / burnPulseSpeed seconds, which is 0.8 s at 2.5.
            float target = burning ? burnStrength * pulse : 0f;

            Color c = burnColor;
            // Alpha moves at most 2.5 per second, so a full 0.75 fades to nothing in 0.3 s, and
            // the Image is disabled below 0.01.
            c.a = Mathf.MoveTowards(burnOverlay.color.a, target, Time.deltaTime * 2.5f);
            burnOverlay.color = c;
            burnOverlay.enabled = c.a > 0.01f;
        }

        /// <summary>
        /// The vignette is static, so it is built once and shared by every StormHUD.
        /// </summary>
        static Sprite vignetteSprite;

        static Sprite VignetteSprite()
        {
            if (vignetteSprite != null) return vignetteSprite;

            const int size = 256;
            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false)
            {
                name = "Burn Vignette",
                wrapMode = TextureWrapMode.Clamp,
            };

            var pixels = new Color32[size * size];
            Vector2 centre = new Vector2(size, size) * 0.5f;
            float max = size * 0.5f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // Distance is measured from each pixel's centre and divided by half the size,
                    // so edge midpoints reach about 1 and corners clamp to 1.
                    float d = Mathf.Clamp01(Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), centre) / max);
                    // Transparent in the middle, solid at the corners.
                    float a = Mathf.Clamp01(Mathf.Pow(d, 2.2f));
                    // For example, d = 0.5 gives 0.5^2.2 ≈ 0.218, an alpha of about 55.
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)(a * 255));
                }
            }

            texture.SetPixels32(pixels);
            texture.Apply();
            vignetteSprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            return vignetteSprite;
        }

        void ShowBanner(string message, Color color)
        {
            bannerLabel.Text = message;
            bannerLabel.Color = color;
            // Restarting the countdown means a new banner replaces whatever is showing.
            bannerRemaining = bannerTime;
        }

        void UpdateBanner()
        {
            if (bannerRemaining <= 0f)
            {
                bannerLabel.Enabled = false;
                return;
            }

            bannerRemaining -= Time.deltaTime;
            bannerLabel.Enabled = true;

            Color c = bannerLabel.Color;
            // Alpha stays at 1 until the last second, then tracks the time left, so 0.4 s left
            // gives 0.4.
            c.a = Mathf.Clamp01(bannerRemaining);
            bannerLabel.Color = c;
        }

        // ---------------------------------------------------------------------
        // Construction
        // ---------------------------------------------------------------------

        void Build()
        {
            var canvasGO = new GameObject("Storm HUD Canvas", typeof(Canvas), typeof(CanvasScaler));
            canvasGO.transform.SetParent(transform, false);

            Canvas canvas = canvasGO.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Draws above overlay canvases that have a lower sorting order.
            canvas.sortingOrder = 100;

            CanvasScaler scaler = canvasGO.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            var overlayGO = new GameObject("Burn Overlay", typeof(RectTransform), typeof(Image));
            overlayGO.transform.SetParent(canvasGO.transform, false);

            RectTransform overlayRt = overlayGO.GetComponent<RectTransform>();
            overlayRt.anchorMin = Vector2.zero;
            overlayRt.anchorMax = Vector2.one;
            overlayRt.offsetMin = overlayRt.offsetMax = Vector2.zero;

            burnOverlay = overlayGO.GetComponent<Image>();
            burnOverlay.sprite = VignetteSprite();
            // Starts transparent so MoveTowards fades it up from zero.
            burnOverlay.color = new Color(burnColor.r, burnColor.g, burnColor.b, 0f);
            // Keeps the full-screen image from taking pointer input.
            burnOverlay.raycastTarget = false;
            burnOverlay.enabled = false;

            // Drawn after the overlay, so the timer and the banner are never tinted.
            timerLabel = Place(HudLabel.Create(
                canvasGO.transform, "Storm Timer", timerFontSize, HudAlign.UpperCenter, calmColor),
                new Vector2(0.5f, 1f), new Vector2(0f, -topMargin), timerFontSize);

            bannerLabel = Place(HudLabel.Create(
                canvasGO.transform, "Storm Banner", bannerFontSize, HudAlign.Center, closingColor),
                new Vector2(0.5f, 0.75f), Vector2.zero, bannerFontSize);
            bannerLabel.Enabled = false;
        }

        /// <summary>
        /// Anchors and positions a label — StormHUD needs two different spots.
        /// Done on the returned label so a call reads as one expression.
        /// </summary>
        static HudLabel Place(HudLabel label, Vector2 anchor, Vector2 position, int fontSize)
        {
            RectTransform rt = label.RectTransform;
            rt.anchorMin = rt.anchorMax = anchor;
            // A top-centre pivot puts the timer's top edge topMargin below the screen top, and the
            // banner's top edge at 75% of the screen height.
            rt.pivot = new Vector2(0.5f, 1f);
            // Labels are 1000 units wide and twice the font size tall.
            rt.sizeDelta = new Vector2(1000f, fontSize * 2f);
            rt.anchoredPosition = position;
            return label;
        }
    }
}
