using System.Collections;
using System.Collections.Generic;
using Fusion;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;
using DradeNor.Gameplay;

namespace DradeNor.UI
{
    /// <summary>
    /// Shows the match result once it is decided — "You Win" or the place you finished —
    /// with buttons to spectate, queue for another match or go back to the main menu.
    ///
    /// Built in code, with the button handlers wired as the buttons are created.
    /// </summary>
    public class MatchEndScreen : MonoBehaviour
    {
        [Header("Scenes")]
        [SerializeField] private string lobbyScene = "Lobby";
        [SerializeField] private string mainMenuScene = "MainMenu";

        [Header("Colour")]
        private static readonly Color winColor = new Color(1f, 0.85f, 0.25f);
        private static readonly Color loseColor = new Color(0.92f, 0.13f, 0.13f);
        private static readonly Color panelColor = Color.black;
        private static readonly Color accentColor = new Color(0.78f, 0.09f, 0.09f);

        private GameObject panel;
        private HudLabel headline;
        private HudLabel detail;

        private const float SlowMotionScale = 0.3f;

        /// <summary>How long the slow-motion plays before the screen appears.</summary>
        private const float SlowMotionSeconds = 2f;

        /// <summary>Original pitches, restored when the slow-motion ends.</summary>
        private readonly Dictionary<AudioSource, float> pitchedSources =
            new Dictionary<AudioSource, float>();

        private bool warnedAboutLeaving;

        /// <summary>True once the end screen is up.</summary>
        public static bool IsOpen { get; private set; }

        private void WarnBeforeLeaving(string scene, string label)
        {
            if (warnedAboutLeaving)
            {
                warnedAboutLeaving = false;
                OnMatchDecided();
                RestoreTime();
                LeaveSession();
                SceneLoader.Load(scene, label);
                return;
            }

            warnedAboutLeaving = true;
            detail.Text = "YOU ARE HOSTING — LEAVING ENDS THE MATCH FOR EVERYONE. PRESS AGAIN TO LEAVE.";
            detail.Color = winColor;
        }

        private void Awake()
        {
            Build();
        }

        private void OnDestroy()
        {
            // Put any pitched-down audio back before the screen goes.
            RestoreTime();
            IsOpen = false;
        }

        private void OnEnable()
        {
            MatchManager.PlayerEliminated += OnPlayerEliminated;
            MatchManager.MatchEnded += OnMatchEnded;
        }

        private void OnDisable()
        {
            MatchManager.PlayerEliminated -= OnPlayerEliminated;
            MatchManager.MatchEnded -= OnMatchEnded;
        }

        private void OnPlayerEliminated(PlayerSize player, int placement)
        {
            if (player == null || player != PlayerSize.Local) return;

            int totalPlayers = MatchManager.Instance != null ? MatchManager.Instance.TotalPlayers : 0;

            headline.Text = "ELIMINATED";
            headline.Color = loseColor;
            detail.Text = totalPlayers > 0
                ? $"YOU PLACED #{placement} OF {totalPlayers}"
                : $"YOU PLACED #{placement}";

            Show();
        }

        private void OnMatchEnded(PlayerRef winner)
        {
            // The winner is the local player when its object's input authority matches.
            PlayerSize local = PlayerSize.Local;
            bool youWon = local != null && local.Object != null
                          && local.Object.InputAuthority == winner;

            if (youWon)
            {
                headline.Text = "LAST ONE STANDING";
                headline.Color = winColor;
                detail.Text = "YOU WIN";

                StartCoroutine(SlowMotionThenShow());
                return;
            }

            // The screen may already be up from an elimination; if so, just append.
            OnMatchDecided();

            if (!panel.activeSelf)
            {
                headline.Text = "MATCH OVER";
                headline.Color = loseColor;
                Show();
                return;
            }

            detail.Text += "   ·   MATCH OVER";
        }

        private IEnumerator SlowMotionThenShow()
        {
            SetAudioPitch(0.55f);

            yield return new WaitForSecondsRealtime(SlowMotionSeconds);

            RestoreTime();
            Show();
        }

        private void RestoreTime()
        {
            SetAudioPitch(1f);
        }

        private void SetAudioPitch(float pitch)
        {
            if (Mathf.Approximately(pitch, 1f))
            {
                foreach (var kvp in pitchedSources)
                {
                    if (kvp.Key != null) kvp.Key.pitch = kvp.Value;
                }
                pitchedSources.Clear();
                return;
            }

            pitchedSources.Clear();
            foreach (AudioSource source in FindObjectsByType<AudioSource>())
            {
                pitchedSources[source] = source.pitch;
                source.pitch *= pitch;
            }
        }

        private void Show()
        {
            // Offer spectating only while there is someone left to watch.
            if (spectateButton != null) spectateButton.SetActive(AnythingToWatch());

            panel.SetActive(true);
            // The cursor is normally locked while you play; an end screen wants a pointer.
            IsOpen = true;
            ShowCursor();
        }

        /// <summary>
        /// Other code may lock the cursor again while this screen is up. Watching the
        /// flag each frame keeps the pointer available.
        /// </summary>
        private void LateUpdate()
        {
            if (IsOpen && !Cursor.visible) ShowCursor();
        }

        private static void ShowCursor()
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>Watch the match out.</summary>
        public void Spectate()
        {
            RestoreTime();
            panel.SetActive(false);
            IsOpen = false;

            // Spectating goes back to a locked, hidden cursor.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            if (Spectator.Instance != null) Spectator.Instance.Begin();
        }

        /// <summary>
        /// Spectating a match that has ended, or one being left, makes no sense, so
        /// any spectating stops here.
        /// </summary>
        private void OnMatchDecided()
        {
            if (Spectator.Instance != null) Spectator.Instance.Stop();
        }

        /// <summary>True when there is a live fighter besides our own to follow.</summary>
        private bool AnythingToWatch()
        {
            if (MatchManager.Instance != null && MatchManager.Instance.MatchOver) return false;

            foreach (PlayerSize candidate in PlayerSize.All)
            {
                if (candidate == null || candidate.IsEliminated) continue;
                if (candidate == PlayerSize.Local) continue;
                return true;
            }

            return false;
        }

        private GameObject spectateButton;

        /// <summary>
        /// True when this client is the server of a match that is still running, so
        /// leaving would end it for everyone. Checked live, because the match can finish
        /// while this overlay is already on screen.
        /// </summary>
        private static bool HostingLiveMatch()
        {
            NetworkRunner runner = FindAnyObjectByType<NetworkRunner>();
            if (runner == null || !runner.IsRunning || !runner.IsServer) return false;

            // A host whose own match has ended is not holding anyone captive.
            return MatchManager.Instance != null && !MatchManager.Instance.MatchOver;
        }

        /// <summary>Back to the lobby, to queue for another match.</summary>
        public void FindNewMatch()
        {
            if (HostingLiveMatch())
            {
                // Leaving as host ends the match for everyone; ask once more first.
                WarnBeforeLeaving(lobbyScene, "FINDING A MATCH");
                return;
            }

            OnMatchDecided();
            RestoreTime();
            LeaveSession();
            SceneLoader.Load(lobbyScene, "FINDING A MATCH");
        }

        /// <summary>Leave the match for good and reach the main menu.</summary>
        public void ReturnToMenu()
        {
            if (HostingLiveMatch())
            {
                WarnBeforeLeaving(mainMenuScene, "LEAVING MATCH");
                return;
            }

            OnMatchDecided();
            RestoreTime();
            LeaveSession();
            SceneLoader.Load(mainMenuScene, "LEAVING MATCH");
        }

        /// <summary>Shuts down this client's network runner, if there is one.</summary>
        private static void LeaveSession()
        {
            NetworkRunner runner = FindAnyObjectByType<NetworkRunner>();
            if (runner != null) runner.Shutdown();
        }

        // ------------------------------------------------------------------ Construction

        private void Build()
        {
            // Built in the gameplay scene, so the overlay belongs to it rather than to
            // MainMenuUI's menu canvas.
            GameObject canvasGo = new GameObject("Match End Canvas",
                typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvasGo.transform.SetParent(transform, false);

            Canvas canvas = canvasGo.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 250;

            CanvasScaler scaler = canvasGo.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            if (FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>() == null)
            {
                new GameObject("EventSystem",
                    typeof(UnityEngine.EventSystems.EventSystem),
                    typeof(InputSystemUIInputModule));
            }

            panel = new GameObject("Panel", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(canvasGo.transform, false);
            RectTransform panelRect = panel.GetComponent<RectTransform>();
            panelRect.anchorMin = Vector2.zero;
            panelRect.anchorMax = Vector2.one;
            panelRect.offsetMin = panelRect.offsetMax = Vector2.zero;
            panel.GetComponent<Image>().color = panelColor;

            headline = Centred(panelRect, "Headline", fontSize: 86,
                                position: new Vector2(0f, 150f), loseColor);
            detail = Centred(panelRect, "Detail", fontSize: 34,
                              position: new Vector2(0f, 60f), Color.white);

            spectateButton = CreateButton(panelRect, "SPECTATE", new Vector2(0f, -40f),
                background: new Color(0.15f, 1f, 0.45f), textColor: Color.black, Spectate);
            CreateButton(panelRect, "FIND NEW MATCH", new Vector2(0f, -115f),
                accentColor, Color.white, FindNewMatch);
            CreateButton(panelRect, "MAIN MENU", new Vector2(0f, -190f),
                new Color(0.12f, 0.12f, 0.12f, 1f), Color.white, ReturnToMenu);

            panel.SetActive(false);
        }

        private static HudLabel Centred(Transform parent, string name, int fontSize,
            Vector2 position, Color color)
        {
            HudLabel label = HudLabel.Create(parent, name, fontSize, HudAlign.Center, color);
            RectTransform rt = label.RectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(1400f, fontSize * 1.8f);
            rt.anchoredPosition = position;
            return label;
        }

        private GameObject CreateButton(Transform parent, string label, Vector2 position,
            Color background, Color textColor, UnityEngine.Events.UnityAction onClick)
        {
            GameObject go = new GameObject(label,
                typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);

            RectTransform rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(400f, 58f);
            rt.anchoredPosition = position;

            Image image = go.GetComponent<Image>();
            image.color = background;

            Button button = go.GetComponent<Button>();
            button.targetGraphic = image;
            button.onClick.AddListener(onClick);

            ColorBlock colors = button.colors;
            colors.highlightedColor = new Color(1.2f, 1.2f, 1.2f, 1f);
            colors.fadeDuration = 0.08f;
            button.colors = colors;

            // The button face is a HudLabel stretched over the whole button.
            HudLabel text = HudLabel.Create(rt, "Label", 26, HudAlign.Center, textColor);
            RectTransform textRect = text.RectTransform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.offsetMax = textRect.offsetMin = Vector2.zero;
            text.Text = label;

            return go;
        }
    }
}
