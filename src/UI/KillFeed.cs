using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DradeNor.Gameplay;
using DradeNor.Networking;

namespace DradeNor.UI
{
    /// <summary>
    /// Killfeed in the bottom left, so the match is readable at a glance: who fell, who took them,
    /// and - above all - whether it was you.
    /// </summary>
    /// <remarks>
    /// Driven by <c>MatchManager.Killed</c>, which reports both the killer and the victim.
    /// </remarks>
    public class KillFeed : MonoBehaviour
    {
        private const int MaxLines = 5;
        private const float LineHeight = 26f;
        private const float HoldSeconds = 7f;
        private const float BottomMargin = 54f;

        private static readonly Color Ordinary = new Color(1f, 1f, 1f, 0.75f);
        private static readonly Color Mine = new Color(0.15f, 1f, 0.45f, 0.95f);
        private static readonly Color AboutMe = new Color(1f, 0.45f, 0.35f, 0.95f);

        private Transform canvas;
        private readonly List<Entry> lines = new List<Entry>();

        private class Entry
        {
            public HudLabel Label;
            public float Expires;
        }

        private void OnEnable() => MatchManager.Killed += OnKilled;
        private void OnDisable() => MatchManager.Killed -= OnKilled;

        private void Start() => canvas = BuildCanvas();

        private void OnKilled(string killer, string victim)
        {
            if (canvas == null || string.IsNullOrEmpty(victim)) return;

            string me = PlayerProfile.ShortName;
            bool iKilled = !string.IsNullOrEmpty(killer) && Matches(killer, me);
            bool iDied = Matches(victim, me);

            string text = string.IsNullOrEmpty(killer)
                ? $"{Strip(victim)} was knocked out"
                : $"{(iKilled ? "You" : Strip(killer))} eliminated {(iDied ? "you" : Strip(victim))}";

            Add(text, iKilled ? Mine : (iDied ? AboutMe : Ordinary));
        }

        // Names may carry a "#..." suffix after the display name, so comparing drops it
        // on either side.
        private static bool Matches(string name, string me)
        {
            return !string.IsNullOrEmpty(me) && Strip(name).Equals(Strip(me), System.StringComparison.OrdinalIgnoreCase);
        }

        private static string Strip(string name)
        {
            if (string.IsNullOrEmpty(name)) return string.Empty;
            int hash = name.IndexOf('#');
            return hash > 0 ? name.Substring(0, hash) : name;
        }

        private void Add(string text, Color color)
        {
            var label = HudLabel.Create(canvas, "Kill", 20, HudAlign.Center, color);
            RectTransform rect = label.RectTransform;
            rect.anchorMin = rect.anchorMax = new Vector2(0f, 0f);
            rect.pivot = new Vector2(0f, 0f);
            rect.sizeDelta = new Vector2(700f, LineHeight);

            // Anchored to the bottom-left and rising as lines are added, so a fresh kill never
            // covers the one still being read above it.
            label.AlignLeft();
            label.Text = text;

            lines.Add(new Entry { Label = label, Expires = Time.unscaledTime + HoldSeconds });

            while (lines.Count > MaxLines) Remove(0);
            Reflow();
        }

        private void Update()
        {
            for (int i = lines.Count - 1; i >= 0; i--)
            {
                if (Time.unscaledTime >= lines[i].Expires)
                {
                    Remove(i);
                    Reflow();
                }
            }
        }

        private void Remove(int index)
        {
            Entry entry = lines[index];
            lines.RemoveAt(index);
            if (entry.Label != null) Destroy(entry.Label.RectTransform.gameObject);
        }

        private void Reflow()
        {
            for (int i = 0; i < lines.Count; i++)
            {
                float y = BottomMargin + (lines.Count - 1 - i) * LineHeight;
                lines[i].Label.RectTransform.anchoredPosition = new Vector2(24f, y);
            }
        }

        private Transform BuildCanvas()
        {
            var go = new GameObject("Kill Feed", typeof(Canvas), typeof(CanvasScaler));
            go.transform.SetParent(transform, false);
            var c = go.GetComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = 120; // above the HUD so a kill is never read behind the food bar

            var scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            return go.transform;
        }
    }
}
