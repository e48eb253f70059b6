using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DradeNor.Gameplay;

namespace DradeNor.UI
{
    /// <summary>
    /// Live match counters — players alive and your kills — shown beneath the minimap.
    /// They are scoreboard facts: nothing in the match reads them back.
    ///
    /// Built in code to match the rest of this project's HUD.
    /// </summary>
    public class MatchStatsHUD : MonoBehaviour
    {
        private const float MinimapBottom = 205f;

        /// <summary>What the count means, in supporting colours — alive a quiet
        /// white, kills a warm red.</summary>
        private static readonly Color AliveColor = new Color(1f, 1f, 1f, 0.92f);
        private static readonly Color KillColor = new Color(1f, 0.45f, 0.35f, 0.95f);

        private HudLabel alive;
        private HudLabel kills;
        private int lastAlive = -1;
        private int lastKills = -1;
        private bool showing;

        private void Start()
        {
            Transform canvas = BuildCanvas();

            alive = Line(canvas, "Alive", MinimapBottom, 24, AliveColor);
            kills = Line(canvas, "Kills", MinimapBottom + 30f, 24, KillColor);

            alive.Enabled = false;
            kills.Enabled = false;
        }

        private void LateUpdate()
        {
            // Shown whenever there is a match; the text is rewritten only when a count
            // changes.
            bool visible = MatchManager.Instance != null;
            if (showing != visible)
            {
                showing = visible;
                alive.Enabled = visible;
                kills.Enabled = visible;
            }

            if (!visible) return;

            int aliveCount = PlayersLeft();
            if (aliveCount != lastAlive)
            {
                lastAlive = aliveCount;
                alive.Text = $"{aliveCount} LEFT";
            }

            int killCount = PlayerSize.Local != null ? PlayerSize.Local.Kills : 0;
            if (killCount != lastKills)
            {
                lastKills = killCount;
                kills.Text = killCount == 1 ? "1 KILL" : $"{killCount} KILLS";
            }
        }

        private static int PlayersLeft()
        {
            int count = 0;
            foreach (PlayerSize candidate in PlayerSize.All)
            {
                if (candidate == null || candidate.IsEliminated) continue;
                count++;
            }
            return count;
        }

        private Transform BuildCanvas()
        {
            // Its own small overlay rather than the minimap's.
            GameObject go = new GameObject("Match Stats",
                typeof(Canvas), typeof(CanvasScaler));
            go.transform.SetParent(transform, false);

            Canvas canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 99;

            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            return go.transform;
        }

        private static HudLabel Line(Transform canvas, string name, float y,
            int size, Color color)
        {
            HudLabel label = HudLabel.Create(canvas, name, size, HudAlign.Center, color);
            RectTransform rt = label.RectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0f, 1f);
            rt.sizeDelta = new Vector2(200f, 28f);
            rt.anchoredPosition = new Vector2(24f, -y);
            label.AlignLeft();
            return label;
        }
    }
}
