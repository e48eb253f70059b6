/*
 * Builds a near-opaque panel on the given canvas that shows a fixed list of release notes under a
 * title, with a close button at the bottom. The panel starts hidden. Toggle flips its visibility
 * and, when it opens, moves menu focus into it. The close button calls the same Toggle, and Close
 * and IsOpen let callers hide or query the panel from outside.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>What has changed, written out line by line, no clever
    /// markup.</summary>
    public class UpdatesPanel
    {
        private readonly GameObject root;

        /// <summary>
        /// Each note starts with a bullet character and is joined with blank lines between notes
        /// below.
        /// </summary>
        private static readonly string[] Notes = {
            "\u2022  This is the first public build. Read CREATOR NOTES on the menu.",
            "\u2022  Matches always have 20 players \u2014 no waiting around in a lobby.",
            "\u2022  Everyone drops across the whole map, so you get time to eat first.",
            "\u2022  Talk to players near you. They hear you, and you hear them.",
            "\u2022  Pick your name in PROFILE. It follows you to any computer.",
            "\u2022  You're safe for the first 25 seconds after landing.",
            "\u2022  Watch the map: red is burning, white is where the fire is heading.",
            "\u2022  Running slow? Set QUALITY to LOW in settings.",
        };

        public UpdatesPanel(Transform canvas, Color accent)
        {
            root = new GameObject("Updates Panel",
                typeof(RectTransform), typeof(Image));
            // Passing false keeps the local layout values set next, relative to the canvas,
            // instead of preserving a world position.
            root.transform.SetParent(canvas, false);
            var rt = root.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(900f, 640f);
            // Centred on the canvas but shifted 120 units to the right.
            rt.anchoredPosition = new Vector2(120f, 0f);
            root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.97f);

            var title = HudLabel.Create(rt, "Title", 40, HudAlign.Center, accent);
            var tr = title.RectTransform;
            tr.anchorMin = new Vector2(0f, 1f); tr.anchorMax = new Vector2(1f, 1f);
            // With a top pivot, the y of -26 puts the title's top edge 26 units below the panel's
            // top, so it spans down to 86.
            tr.pivot = new Vector2(0.5f, 1f);
            tr.sizeDelta = new Vector2(0f, 60f);
            tr.anchoredPosition = new Vector2(0f, -26f);
            title.Text = "WHAT'S NEW";

            var notes = HudLabel.Create(rt, "Notes", 22, HudAlign.UpperCenter, Color.white);
            var n = notes.RectTransform;
            n.anchorMin = new Vector2(0f, 0f); n.anchorMax = new Vector2(1f, 1f);
            // Insets of 110 at the bottom and 104 at the top keep the notes clear of the close
            // button (24 + 52 = 76) and the title (26 + 60 = 86).
            n.offsetMin = new Vector2(56f, 110f);
            n.offsetMax = new Vector2(-56f, -104f);
            notes.AlignLeft();
            notes.Text = string.Join("\n\n", Notes);

            BuildClose(rt, accent);
            // Starts hidden, so the first Toggle opens it.
            root.SetActive(false);
        }

        public bool IsOpen => root != null && root.activeSelf;

        public void Close() { if (root != null) root.SetActive(false); }

        public void Toggle()
        {
            root.SetActive(!root.activeSelf);
            // Focus moves only when opening, not when hiding.
            if (root.activeSelf) MenuNavigator.FocusInside(root.transform);
        }

        private void BuildClose(RectTransform parent, Color accent)
        {
            var go = new GameObject("Close", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);
            var rt = go.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.sizeDelta = new Vector2(240f, 52f);
            rt.anchoredPosition = new Vector2(0f, 24f);
            go.GetComponent<Image>().color = accent;
            // The button can only be clicked while the panel is visible, so Toggle here always
            // hides it.
            go.GetComponent<Button>().onClick.AddListener(Toggle);

            var label = HudLabel.Create(rt, "Label", 24, HudAlign.Center, Color.black);
            var lr = label.RectTransform;
            lr.anchorMin = Vector2.zero; lr.anchorMax = Vector2.one;
            // Zero offsets stretch the label over the whole button.
            lr.offsetMax = lr.offsetMin = Vector2.zero;
            label.Text = "CLOSE";
        }
    }
}
