/*
 * Lists the local player's active timed powers as a stack of plates in the top-right corner of the
 * screen, each with a name and a whole-second countdown. Awake builds the canvas and anchor root
 * once. Each Update walks the tracked powers in order, fills plates from the top through Show, and
 * hides any that are left over. GetEntry creates plates on demand and keeps them for reuse, so the
 * pool grows only to the most powers shown at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DradeNor.Gameplay;

namespace DradeNor.UI
{
    // For each power you have on the local player: what it is, and how long it has left.
    //
    // One a line, each on its own plate, with a countdown in seconds that flashes red
    // once the power is about to run out.
    public class PowerHUD : MonoBehaviour
    {
        [Header("Layout")]
        [Tooltip("Wide enough for the longest name plus its countdown.")]
        [SerializeField] private float entryWidth = 210f;
        [SerializeField] private float entryHeight = 46f;
        [SerializeField] private float spacing = 8f;
        /// <summary>
        /// Inset of the whole stack from the screen's top-right corner, in reference-resolution
        /// units.
        /// </summary>
        [SerializeField] private Vector2 margin = new Vector2(24f, 24f);

        [Header("Look")]
        [SerializeField] private Color backgroundColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private int fontSize = 20;
        [Tooltip("Seconds left when the countdown starts flashing.")]
        [SerializeField] private float warningTime = 5f;

        /// <summary>
        /// Plates indexed by display row. They are never removed, only hidden when unused.
        /// </summary>
        private readonly List<Entry> entries = new List<Entry>();
        private RectTransform root;

        // The timed powers shown here, in display order.
        private static readonly PowerType[] Tracked =
        {
            PowerType.DoubleShot, PowerType.TripleShot, PowerType.QuadShot,
            PowerType.Laser, PowerType.Cannon, PowerType.DoubleCannon,
            PowerType.SpeedUp, PowerType.SpeedUp2, PowerType.SpeedUp3,
            PowerType.Spring, PowerType.ZeroG, PowerType.Magnet
        };

        private void Awake()
        {
            Build();
        }

        private void Update()
        {
            // Checking powers covers size too, since powers is null when there is no local player.
            // No local player, or an eliminated one, leaves shown at zero, so every plate is
            // hidden below.
            var size = PlayerSize.Local;
            var powers = size != null ? size.GetComponent<PlayerPowerups>() : null;

            int shown = 0;
            if (powers != null && !size.IsEliminated)
            {
                foreach (var type in Tracked)
                {
                    if (!powers.IsActive(type))
                        continue;

                    // An active power with no time left is skipped rather than shown as 0.
                    float remaining = powers.Remaining(type);
                    if (remaining <= 0f)
                        continue;

                    // shown counts only displayed powers, so rows stay packed with no gaps for
                    // skipped ones.
                    Show(shown++, type, remaining);
                }
            }

            for (int i = shown; i < entries.Count; i++)
                entries[i].Rect.gameObject.SetActive(false);
        }

        private void Show(int index, PowerType type, float remaining)
        {
            var entry = GetEntry(index);
            entry.Rect.gameObject.SetActive(true);
            // With the defaults each row is 46 + 8 = 54 units lower, so index 2 sits 108 units
            // below the top.
            entry.Rect.anchoredPosition = new Vector2(0f, -index * (entryHeight + spacing));

            var color = Powers.ColorOf(type);
            entry.Name.Text = Powers.ShortNameOf(type);
            entry.Name.Color = color;

            // Flashes red once it is about to run out, the same on every entry.
            bool warning = remaining <= warningTime;
            // At this rate PingPong goes from 0 to 1 and back every half second. All warning
            // entries share Time.time, so they pulse in step.
            float pulse = warning ? Mathf.PingPong(Time.time * 4f, 1f) : 0f;
            entry.Background.color = Color.Lerp(backgroundColor, new Color(0.6f, 0.1f, 0.1f, 0.75f), pulse);

            // Rounded up: with warningTime 5, a time of 5.1 reads 6 without flashing, and 5.0
            // reads 5 and flashes. It never reads 0, because Update skips non-positive times.
            entry.Timer.Text = Mathf.CeilToInt(remaining).ToString();
            entry.Timer.Color = warning ? Color.Lerp(Color.white, new Color(1f, 0.6f, 0.5f), pulse) : Color.white;
        }

        private Entry GetEntry(int index)
        {
            while (entries.Count <= index)
                entries.Add(CreateEntry(entries.Count));
            return entries[index];
        }

        private Entry CreateEntry(int index)
        {
            var go = new GameObject($"Power {index}", typeof(RectTransform), typeof(Image));
            go.transform.SetParent(root, false);

            var rect = go.GetComponent<RectTransform>();
            // Anchor and pivot both sit at root's top-right, so a y of zero puts the plate's top
            // edge at root's corner and negative values move it down.
            rect.anchorMin = rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);
            rect.sizeDelta = new Vector2(entryWidth, entryHeight);

            var background = go.GetComponent<Image>();
            background.color = backgroundColor;
            background.raycastTarget = false;

            var name = HudLabel.Create(rect, "Name", fontSize, HudAlign.Center, Color.white);
            var nameRect = name.RectTransform;
            nameRect.anchorMin = new Vector2(0f, 0f);
            // The name takes the left 68% and the timer the right 32%, each inset 14 units from
            // the plate's outer edge.
            nameRect.anchorMax = new Vector2(0.68f, 1f);
            nameRect.offsetMin = new Vector2(14f, 0f);
            nameRect.offsetMax = Vector2.zero;
            name.AlignLeft();

            var timer = HudLabel.Create(rect, "Timer", fontSize, HudAlign.Center, Color.white);
            var timerRect = timer.RectTransform;
            timerRect.anchorMin = new Vector2(0.68f, 0f);
            timerRect.anchorMax = new Vector2(1f, 1f);
            timerRect.offsetMin = Vector2.zero;
            timerRect.offsetMax = new Vector2(-14f, 0f);
            timer.AlignRight();

            return new Entry { Rect = rect, Background = background, Name = name, Timer = timer };
        }

        private void Build()
        {
            var canvasObj = new GameObject("Power HUD Canvas", typeof(Canvas), typeof(CanvasScaler));
            canvasObj.transform.SetParent(transform, false);

            var canvas = canvasObj.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 99;

            var scaler = canvasObj.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // Scales against 1920×1080, weighing width and height equally, so the layout values
            // are in that reference's units.
            scaler.matchWidthOrHeight = 0.5f;

            var rootObj = new GameObject("Powers", typeof(RectTransform));
            rootObj.transform.SetParent(canvasObj.transform, false);
            root = rootObj.GetComponent<RectTransform>();
            root.anchorMin = root.anchorMax = new Vector2(1f, 1f);
            root.pivot = new Vector2(1f, 1f);
            root.anchoredPosition = new Vector2(-margin.x, -margin.y);
            // A zero-size root acts as the single corner point the plates hang from.
            root.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// One plate's parts, kept so Show can update them without searching the hierarchy.
        /// </summary>
        private class Entry
        {
            public RectTransform Rect;
            public Image Background;
            public HudLabel Name;
            public HudLabel Timer;
        }
    }
}
