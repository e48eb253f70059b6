using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// Loads a scene behind a loading screen. Kicks the load off and tracks its real
    /// progress, so the bar tells the truth instead of running on a timer.
    /// </summary>
    public class SceneLoader : MonoBehaviour
    {
        private const float MinimumSeconds = 1.2f;

        private static readonly string[] Hints =
        {
            "EAT FOOD TO GROW — FOOD IS BOTH YOUR AMMO AND YOUR HEALTH",
            "GET SHOT AND YOU DROP THE ENERGY YOU WERE CARRYING",
            "WITH NO ENERGY LEFT, A SINGLE HIT ENDS YOU",
            "BIG PLAYERS HIT HARDER TO MISS — AND MOVE SLOWER",
            "POWER ORBS STACK: A SECOND MAGNET ADDS 30 SECONDS",
            "STAY AHEAD OF THE FIRE. IT ONLY GETS FASTER",
        };

        private static SceneLoader instance;

        private Image barFill;
        private HudLabel status;
        private HudLabel hint;
        private bool holding;
        private bool loading;

        /// <summary>
        /// Throws up the loading screen and keeps it there until HideOverlay is called,
        /// for when the wait isn't a scene change but something else — mostly the room
        /// joining in the background. The bar has no real progress to show there, so it
        /// sits in an indeterminate sweep rather than promising a percentage.
        /// </summary>
        public static void ShowOverlay(string label)
        {
            Ensure();
            instance.status.Text = label;
            instance.hint.Text = Hints[Random.Range(0, Hints.Length)];
            instance.SetProgress(0f);
            instance.holding = true;
            instance.gameObject.SetActive(true);
        }

        public static void HideOverlay()
        {
            if (instance == null || !instance.holding)
            {
                return;
            }
            instance.holding = false;
            // A load under way tears the loader down itself once its scene is up.
            if (instance.loading)
            {
                return;
            }
            Destroy(instance.gameObject);
            instance = null;
        }

        private void Update()
        {
            if (!holding)
            {
                return;
            }
            // A two-way sweep — the usual "connecting" bar — since room joining has no
            // meter that means anything.
            SetProgress(Mathf.PingPong(Time.unscaledTime * 0.45f, 1f));
        }

        private static void Ensure()
        {
            if (instance != null)
            {
                return;
            }
            GameObject go = new GameObject("Scene Loader");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<SceneLoader>();
            instance.Build();
        }

        public static void Load(string sceneName, string label = "LOADING")
        {
            // Without this, a scene that is missing from the build settings fails silently,
            // and you spend a while wondering why nothing happens when you press Play.
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError(
                    "Scene '" + sceneName + "' isn't in the build list. Add it under " +
                    "File → Build Profiles, or run Tools → DradeNor → Register Scenes In Build."
                );
                return;
            }

            Ensure();
            instance.StartCoroutine(instance.LoadRoutine(sceneName, label));
        }

        private System.Collections.IEnumerator LoadRoutine(string sceneName, string label)
        {
            status.Text = label;
            hint.Text = Hints[Random.Range(0, Hints.Length)];
            float started = Time.unscaledTime;
            loading = true;

            AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
            operation.allowSceneActivation = false;

            // Unity stops at 0.9 until activation is allowed, so that's the real end of
            // loading. Hold there until the minimum display time has also passed.
            while (operation.progress < 0.9f || Time.unscaledTime - started < MinimumSeconds)
            {
                float real = Mathf.Clamp01(operation.progress / 0.9f);
                float minimum = Mathf.Clamp01((Time.unscaledTime - started) / MinimumSeconds);
                SetProgress(Mathf.Min(real, minimum));
                yield return null;
            }

            SetProgress(1f);
            yield return null;

            operation.allowSceneActivation = true;
            while (!operation.isDone)
            {
                yield return null;
            }

            // Once the destination scene is up, tear this loader down — unless something
            // kept the overlay up through the change, in which case it carries on.
            loading = false;
            if (holding)
            {
                yield break;
            }
            Destroy(gameObject);
            instance = null;
        }

        private void SetProgress(float value)
        {
            if (barFill != null)
            {
                barFill.rectTransform.anchorMax = new Vector2(Mathf.Clamp01(value), 1f);
            }
        }

        private void Build()
        {
            // One global overlay, so it has to survive over the menu and into the match
            // alike — a per-scene canvas would vanish the moment the scene changed, which
            // is the one moment it's needed.
            GameObject cv = new GameObject("Loading Canvas", typeof(Canvas), typeof(CanvasScaler));
            cv.transform.SetParent(transform, false);
            Canvas canvas = cv.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 500;
            CanvasScaler scaler = cv.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);

            // Solid, so nothing from the old scene bleeds through while it loads.
            GameObject bg = new GameObject("Background", typeof(RectTransform), typeof(Image));
            bg.transform.SetParent(cv.transform, false);
            RectTransform bgRect = bg.GetComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.offsetMin = bgRect.offsetMax = Vector2.zero;
            bg.GetComponent<Image>().color = new Color(0.03f, 0.04f, 0.06f, 1f);

            status = HudLabel.Create(cv.transform, "Status", 54, HudAlign.Center, Color.white);
            RectTransform statusRect = status.RectTransform;
            statusRect.anchorMin = statusRect.anchorMax = new Vector2(0.5f, 0.5f);
            statusRect.sizeDelta = new Vector2(1200f, 80f);
            statusRect.anchoredPosition = new Vector2(0f, 60f);

            GameObject track = new GameObject("Bar", typeof(RectTransform), typeof(Image));
            track.transform.SetParent(cv.transform, false);
            RectTransform trackRect = track.GetComponent<RectTransform>();
            trackRect.anchorMin = trackRect.anchorMax = new Vector2(0.5f, 0.5f);
            trackRect.sizeDelta = new Vector2(640f, 18f);
            trackRect.anchoredPosition = new Vector2(0f, -10f);
            track.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.15f);

            GameObject fill = new GameObject("Fill", typeof(RectTransform), typeof(Image));
            fill.transform.SetParent(trackRect, false);
            RectTransform fillRect = fill.GetComponent<RectTransform>();
            fillRect.anchorMin = Vector2.zero;
            fillRect.anchorMax = new Vector2(0f, 1f);
            fillRect.offsetMin = fillRect.offsetMax = Vector2.zero;
            // Growing from the left edge rather than the middle is what makes it read as
            // progress instead of a shimmer.
            fillRect.pivot = new Vector2(0f, 0.5f);
            barFill = fill.GetComponent<Image>();
            barFill.color = new Color(0.25f, 0.95f, 0.6f);

            hint = HudLabel.Create(cv.transform, "Hint", 22, HudAlign.Center, new Color(1f, 1f, 1f, 0.7f));
            RectTransform hintRect = hint.RectTransform;
            hintRect.anchorMin = hintRect.anchorMax = new Vector2(0.5f, 0f);
            hintRect.sizeDelta = new Vector2(1500f, 40f);
            hintRect.anchoredPosition = new Vector2(0f, 90f);
        }
    }
}
