/*
 * Builds the main menu entirely in code when the component wakes. It creates a screen-space
 * overlay canvas, a darkened left strip, the title, four side panels sharing the accent colour,
 * six stacked buttons, the player's name and a version tag. Every button except PLAY and QUIT goes
 * through Show, so at most one panel is open at a time, and PLAY hands the lobby scene to
 * SceneLoader. The name label follows PlayerProfile.Changed: it subscribes while building and
 * unsubscribes in OnDestroy.
 */
using System.Collections.Generic;
using DradeNor.Networking;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// The main menu, built in code: a navigation list down the left and the player's
    /// name on the right, with PLAY entering the lobby.
    /// </summary>
    public class MainMenuUI : MonoBehaviour
    {
        // ----------------------------------------------------------------- Inspector fields

        [Header("Scenes")]
        [Tooltip("Scene loaded by Play — the lobby, which then starts the match.")]
        [SerializeField] private string lobbyScene = "Lobby";

        [Header("Text")]
        [SerializeField] private string title = "DRADENOR";
        [SerializeField] private string subtitle = "ONLINE";
        [SerializeField] private string playerName = "PLAYER ONE";

        [Header("Layout")]
        [SerializeField] private Vector2 menuOrigin = new Vector2(70f, -430f);
        [SerializeField] private Vector2 buttonSize = new Vector2(320f, 46f);
        [SerializeField] private float buttonSpacing = 8f;

        // ----------------------------------------------------------------- State

        private readonly List<Button> menuButtons = new List<Button>();

        private static readonly Color titleColor = Color.white;
        private static readonly Color accentColor = new Color(0.15f, 1f, 0.45f);
        private static readonly Color buttonColor = new Color(0.09f, 0.11f, 0.09f, 0.95f);
        private static readonly Color backdropColor = new Color(0f, 0f, 0f, 0.92f);

        private const string version = "ALPHA";
        private SettingsPanel settings;
        private ProfilePanel profile;
        private UpdatesPanel updates;
        private CreatorNotesPanel creatorNotes;

        // ----------------------------------------------------------------- Unity

        private void Awake()
        {
            // The cursor is freed and shown because the menu is driven entirely by pointer clicks.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            // Build runs before sign-in is requested, so the name label already exists and listens
            // to PlayerProfile.Changed by the time any change is raised.
            Build();
            PlayerProfile.EnsureSignedIn();
        }

        private void OnDestroy()
        {
            // Changed is a static event and would keep calling RefreshPlayerName on this destroyed
            // component if it were not removed here.
            PlayerProfile.Changed -= RefreshPlayerName;
            // The null check covers a Build that stopped before the profile panel was created.
            profile?.Dispose();
        }

        // ----------------------------------------------------------------- Actions

        public void Play()
        {
            // An empty or whitespace-only scene name from the Inspector is logged, and nothing is
            // loaded.
            if (string.IsNullOrWhiteSpace(lobbyScene))
            {
                Debug.LogError("MainMenuUI: no lobby scene set.", this);
                return;
            }

            SceneLoader.Load(lobbyScene, "FINDING A MATCH");
        }

        public void Quit()
        {
            Application.Quit();
        }

        // ----------------------------------------------------------------- Build

        private void Build()
        {
            // Later siblings draw over earlier ones, so the backdrop, created first, stays behind
            // the title, buttons and labels.
            Transform canvas = BuildCanvas();

            BuildBackdrop(canvas);
            BuildTitle(canvas);
            settings = new SettingsPanel(canvas, accentColor);
            profile = new ProfilePanel(canvas, accentColor);
            updates = new UpdatesPanel(canvas, accentColor);
            creatorNotes = new CreatorNotesPanel(canvas, accentColor);
            BuildMenu(canvas);
            BuildCharacterPanel(canvas);
            BuildVersion(canvas);
        }

        private Transform BuildCanvas()
        {
            // Without the GraphicRaycaster, the canvas's buttons would receive no clicks.
            GameObject go = new GameObject("Menu Canvas",
                typeof(Canvas),
                typeof(CanvasScaler),
                typeof(GraphicRaycaster));
            go.transform.SetParent(transform, false);

            Canvas canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            // A value of 0.5 blends width and height scaling on a log scale. On a 3840×1080
            // screen, the width factor is 2 and the height factor is 1, so the UI scales by 2^0.5,
            // about 1.41.
            scaler.matchWidthOrHeight = 0.5f;

            // A menu scene has no gameplay UI to have created an EventSystem for.
            if (FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>() == null)
            {
                // The EventSystem uses the Input System's UI module rather than the legacy
                // StandaloneInputModule.
                new GameObject("EventSystem",
                    typeof(UnityEngine.EventSystems.EventSystem),
                    typeof(InputSystemUIInputModule));
            }

            return go.transform;
        }

        /// <summary>
        /// Darkens the left portion behind the menu so the navigation reads against the
        /// bright sky rather than fighting it.
        /// </summary>
        private void BuildBackdrop(Transform canvas)
        {
            GameObject go = new GameObject("Backdrop", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(canvas, false);

            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(0f, 0f);
            // The anchors span the left 42% of the canvas at full height, about 806 units at the
            // 1920 reference width. That comfortably covers the buttons, which end at x = 410.
            rt.anchorMax = new Vector2(0.42f, 1f);
            rt.offsetMin = rt.offsetMax = Vector2.zero;

            Image image = go.GetComponent<Image>();
            image.color = backdropColor;
            // Turning off raycasts keeps the decorative strip from consuming pointer events.
            image.raycastTarget = false;
        }

        private void BuildTitle(Transform canvas)
        {
            HudLabel title = HudLabel.Create(canvas, "Title", 110, HudAlign.Center, titleColor);
            RectTransform titleRect = title.RectTransform;
            // The label is anchored and pivoted at the top-left corner, so anchoredPosition counts
            // right and down from the screen's top-left.
            titleRect.anchorMin = titleRect.anchorMax = new Vector2(0f, 1f);
            titleRect.pivot = new Vector2(0f, 1f);
            titleRect.sizeDelta = new Vector2(1000f, 150f);
            titleRect.anchoredPosition = new Vector2(60f, -70f);
            title.AlignLeft();
            // this.title is required here because the local HudLabel named title hides the
            // serialized string field.
            title.Text = this.title;

            HudLabel sub = HudLabel.Create(canvas, "Subtitle", 54, HudAlign.Center, accentColor);
            RectTransform subRect = sub.RectTransform;
            subRect.anchorMin = subRect.anchorMax = new Vector2(0f, 1f);
            subRect.pivot = new Vector2(0f, 1f);
            subRect.sizeDelta = new Vector2(800f, 80f);
            subRect.anchoredPosition = new Vector2(66f, -210f);
            sub.AlignLeft();
            sub.Text = subtitle;
        }

        private void BuildMenu(Transform canvas)
        {
            // The index picks each button's vertical slot: 0 is the top (PLAY) and 5 is the bottom
            // (QUIT).
            CreateMenuButton(canvas, 0, "PLAY", highlighted: true, Play);
            CreateMenuButton(canvas, 1, "SETTINGS", highlighted: false,
                () => Show(settings.IsOpen, settings.Toggle));
            CreateMenuButton(canvas, 2, "UPDATES", highlighted: false,
                () => Show(updates.IsOpen, updates.Toggle));
            CreateMenuButton(canvas, 3, "PROFILE", highlighted: false,
                () => Show(profile.IsOpen, profile.Toggle));
            CreateMenuButton(canvas, 4, "CREATOR NOTES", highlighted: false,
                () => Show(creatorNotes.IsOpen, creatorNotes.Toggle));
            CreateMenuButton(canvas, 5, "QUIT", highlighted: false, Quit);
        }

        /// <summary>Opens one panel and closes the rest — one clean screen at a time.</summary>
        private void Show(bool alreadyOpen, System.Action toggle)
        {
            // Every panel is closed first, and Toggle is then called only on a panel that was not
            // open. Clicking the button of the open panel therefore just closes it. Clicking
            // another button closes the open panel and toggles the chosen one from its closed
            // state.
            settings.Close();
            profile.Close();
            updates.Close();
            creatorNotes.Close();
            if (!alreadyOpen) toggle();
        }

        private void CreateMenuButton(Transform canvas, int index, string label,
            bool highlighted, UnityEngine.Events.UnityAction onClick)
        {
            GameObject go = new GameObject(label,
                typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(canvas, false);

            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            // The highlighted entry grows by 20×8, so with the default size PLAY is 340×54 while
            // the others are 320×46.
            rt.sizeDelta = highlighted ? buttonSize + new Vector2(20f, 8f) : buttonSize;
            // Slots are 46 + 8 = 54 units apart, so QUIT (index 5) sits at y = -430 - 270 = -700.
            // PLAY's extra 8 units of height take up its spacing, so its bottom edge at -484 meets
            // the top of SETTINGS.
            rt.anchoredPosition = menuOrigin + new Vector2(0f, -index * (buttonSize.y + buttonSpacing));

            Image background = go.GetComponent<Image>();
            background.color = highlighted ? accentColor : buttonColor;

            Button button = go.GetComponent<Button>();
            button.targetGraphic = background;
            button.onClick.AddListener(onClick);

            ColorBlock colors = button.colors;
            colors.normalColor = Color.white;
            // These tints multiply the Image colour. Highlighted lightens the face, pressed
            // darkens it, and both fade over 0.08 s.
            colors.highlightedColor = new Color(1.25f, 1.25f, 1.25f, 1f);
            colors.pressedColor = new Color(0.8f, 0.8f, 0.8f, 1f);
            colors.fadeDuration = 0.08f;
            button.colors = colors;

            menuButtons.Add(button);

            // The highlighted entry has dark, larger text so it reads on the bright accent fill.
            // The others have white text on the dark button colour.
            int fontSize = highlighted ? 30 : 24;
            Color textColor = highlighted ? new Color(0.05f, 0.12f, 0.08f) : Color.white;

            HudLabel caption = HudLabel.Create(rt, "Label", fontSize, HudAlign.Center, textColor);
            RectTransform labelRect = caption.RectTransform;
            labelRect.anchorMin = Vector2.zero;
            labelRect.anchorMax = Vector2.one;
            // The caption fills the button except for a left inset, which is wider on the
            // highlighted entry, where the arrow sits.
            labelRect.offsetMin = new Vector2(highlighted ? 44f : 24f, 0f);
            labelRect.offsetMax = Vector2.zero;
            caption.AlignLeft();
            caption.Text = label;

            if (highlighted)
            {
                // The arrow on the active entry.
                HudLabel arrow = HudLabel.Create(rt, "Arrow", fontSize, HudAlign.Center, textColor);
                RectTransform arrowRect = arrow.RectTransform;
                // The arrow is pinned to the button's left edge at full height: a 40-unit column
                // starting 16 units in, centred vertically by the 0.5 pivot.
                arrowRect.anchorMin = new Vector2(0f, 0f);
                arrowRect.anchorMax = new Vector2(0f, 1f);
                arrowRect.pivot = new Vector2(0f, 0.5f);
                arrowRect.sizeDelta = new Vector2(40f, 0f);
                arrowRect.anchoredPosition = new Vector2(16f, 0f);
                arrow.Text = ">";
            }
        }

        private void BuildCharacterPanel(Transform canvas)
        {
            HudLabel name = HudLabel.Create(canvas, "Player Name", 30, HudAlign.Center, Color.white);
            RectTransform nameRect = name.RectTransform;
            // The label is anchored and pivoted bottom-right: its right edge sits 80 units in from
            // the screen's right and its bottom 250 units up. AlignRight keeps longer names
            // growing leftward.
            nameRect.anchorMin = nameRect.anchorMax = new Vector2(1f, 0f);
            nameRect.pivot = new Vector2(1f, 0f);
            nameRect.sizeDelta = new Vector2(420f, 44f);
            nameRect.anchoredPosition = new Vector2(-80f, 250f);
            name.AlignRight();

            playerNameLabel = name;
            // Refreshing at once fills the label before any Changed event fires. The subscription
            // after it keeps the label current.
            RefreshPlayerName();
            PlayerProfile.Changed += RefreshPlayerName;
        }

        private HudLabel playerNameLabel;

        private void RefreshPlayerName()
        {
            // This returns quietly if Changed arrives before the label has been built.
            if (playerNameLabel == null) return;
            string liveName = PlayerProfile.ShortName;
            // A null or empty ShortName falls back to the Inspector's playerName unchanged. A live
            // name is upper-cased, so "ranger" shows as "RANGER".
            playerNameLabel.Text = string.IsNullOrEmpty(liveName) ? playerName : liveName.ToUpperInvariant();
        }

        private void BuildVersion(Transform canvas)
        {
            HudLabel label = HudLabel.Create(canvas, "Version", 18, HudAlign.Center,
                new Color(1f, 1f, 1f, 0.6f));
            RectTransform rt = label.RectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = new Vector2(1f, 0f);
            rt.sizeDelta = new Vector2(300f, 30f);
            rt.anchoredPosition = new Vector2(-30f, 24f);
            label.AlignRight();
            // The tag shows the fixed version constant at 60% opacity in the bottom-right corner,
            // 30 units in and 24 up.
            label.Text = version;
        }
    }
}
