/*
 * Shows a title card once at startup, and only when the first loaded scene is the menu scene. The
 * startup hook creates a persistent object carrying this component, and Awake then builds a black
 * overlay canvas with a title label, a second label and an accent rule. Update drives every
 * animation from one unscaled age counter: the alpha, the title's scale and the rule's width. Once
 * the card starts leaving, it fades to zero and the object destroys itself.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// A title card on the way into the menu, built in code like the HUD: no sprites, no fonts.
    /// The card fades in and the title settles from a touch larger. The rule under it grows out from the
    /// centre. It leaves at HoldUntil, or earlier on any key, click or confirm button, and fades out.
    /// </summary>
    public class BootSplash : MonoBehaviour
    {
        /// <summary>
        /// Compared with the active scene's name at startup, so the splash appears only when the
        /// game boots straight into this scene.
        /// </summary>
        const string MenuScene = "MainMenu";

        const float FadeIn = 0.5f;
        const float LineStart = 0.25f;          // seconds before the rule starts to grow
        const float LineGrow = 0.7f;            // seconds the rule takes to reach full width
        /// <summary>
        /// Age at which the card starts leaving on its own; with full fade-in it reaches zero alpha
        /// at 2.1 + 0.55 = 2.65 s.
        /// </summary>
        const float HoldUntil = 2.1f;
        const float FadeOut = 0.55f;
        const float SkipAllowedAfter = 0.25f;   // seconds after start before a skip is accepted

        static readonly Color Accent = new Color(0.15f, 1f, 0.45f);

        CanvasGroup group;
        RectTransform titleRect;
        RectTransform lineRect;
        float lineWidth;
        float age;
        bool leaving;
        /// <summary>
        /// Age at which leaving began, kept so the fade-out is timed from that moment rather than
        /// from startup.
        /// </summary>
        float leftAt;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        static void Show()
        {
            // Runs once after the first scene loads, so opening any other scene first shows no
            // splash.
            if (SceneManager.GetActiveScene().name != MenuScene) return;
            var splash = new GameObject("Boot Splash");
            // Lets the card survive the menu loading another scene while it is still fading.
            DontDestroyOnLoad(splash);
            splash.AddComponent<BootSplash>();
        }

        void Awake() => Build();

        void Update()
        {
            // Unscaled time keeps the card animating even if the game sets Time.timeScale to zero.
            age += Time.unscaledDeltaTime;

            // Latches once, so later frames or repeated presses cannot restart the fade-out.
            if (!leaving && (age >= HoldUntil || (age >= SkipAllowedAfter && Skipped())))
            {
                leaving = true;
                leftAt = age;
            }

            // Fading out starts from however far the fade-in had got.
            group.alpha = leaving
                ? Mathf.Clamp01(leftAt / FadeIn) * (1f - Mathf.Clamp01((age - leftAt) / FadeOut))
                : Mathf.Clamp01(age / FadeIn);

            // The title eases from 1.05 to 1.0 scale over 0.8 s, on its own clock, whether or not
            // the card is leaving.
            float settle = Ease(Mathf.Clamp01(age / 0.8f));
            titleRect.localScale = Vector3.one * Mathf.Lerp(1.05f, 1f, settle);

            // Before LineStart the ratio is negative and clamps to 0, so the rule has no width. At
            // age 0.6 it is 0.35 / 0.7 = 0.5, which eases to 0.875, a width of 490.
            float grow = Ease(Mathf.Clamp01((age - LineStart) / LineGrow));
            lineRect.sizeDelta = new Vector2(lineWidth * grow, lineRect.sizeDelta.y);

            // Clamp01 makes the fade-out reach exactly 0, so this test is met and the object is
            // removed.
            if (leaving && group.alpha <= 0f) Destroy(gameObject);
        }

        /// <summary>
        /// Cubic ease-out: fast at first, then settling. Ease(0.5) = 1 - 0.125 = 0.875.
        /// </summary>
        static float Ease(float t) => 1f - Mathf.Pow(1f - t, 3f);

        /// <summary>
        /// Reads only presses made in this frame, and skips any device that is not connected, so a
        /// missing keyboard, mouse or gamepad is not an error.
        /// </summary>
        static bool Skipped()
        {
            if (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame) return true;
            if (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame) return true;
            if (Gamepad.current == null) return false;
            return Gamepad.current.buttonSouth.wasPressedThisFrame || Gamepad.current.startButton.wasPressedThisFrame;
        }

        void Build()
        {
            var root = new GameObject("Splash Canvas", typeof(Canvas), typeof(CanvasScaler), typeof(CanvasGroup));
            root.transform.SetParent(transform, false);
            var canvas = root.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30000;                          // over the menu and any game overlay
            var scaler = root.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // Scales by an equal blend of the width and height ratios to the 1920x1080 reference.
            scaler.matchWidthOrHeight = 0.5f;

            group = root.GetComponent<CanvasGroup>();
            group.alpha = 0f;
            // The card takes no raycasts, so it does not swallow clicks aimed at UI underneath it.
            group.blocksRaycasts = false;
            group.interactable = false;

            var t = root.transform;
            Backdrop(t);
            // Only the title's rect is kept, for the scale animation. The second label is placed
            // below the rule and never changes after this.
            titleRect = Label(t, "Title", 132, Color.white, 30f, new Vector2(1400f, 170f), "DRADENOR").RectTransform;
            lineRect = Line(t);
            Label(t, "Studio", 26, Accent, -78f, new Vector2(1000f, 40f), "EMBERLIGHT GAMES");
        }

        static void Backdrop(Transform parent)
        {
            var obj = new GameObject("Black", typeof(RectTransform), typeof(Image));
            obj.transform.SetParent(parent, false);
            var rect = obj.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            var image = obj.GetComponent<Image>();
            image.color = Color.black;
            image.raycastTarget = false;
        }

        static HudLabel Label(Transform parent, string name, int size, Color color, float y, Vector2 boxSize, string text)
        {
            var label = HudLabel.Create(parent, name, size, HudAlign.Center, color);
            var rect = label.RectTransform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = boxSize;
            rect.anchoredPosition = new Vector2(0f, y);
            label.Text = text;
            return label;
        }

        RectTransform Line(Transform parent)
        {
            var obj = new GameObject("Rule", typeof(RectTransform), typeof(Image));
            obj.transform.SetParent(parent, false);
            var rect = obj.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(0f, 3f);                 // grows to lineWidth in Update
            rect.anchoredPosition = new Vector2(0f, -36f);
            var image = obj.GetComponent<Image>();
            image.color = Accent;
            image.raycastTarget = false;
            // Set here and read every Update. Build runs from Awake, so this is set before the
            // first frame uses it.
            lineWidth = 560f;
            return rect;
        }
    }
}
