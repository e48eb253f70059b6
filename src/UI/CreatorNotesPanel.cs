/*
 * Builds a hidden creator-notes panel under a given canvas: a title, a wrapped paragraph, three
 * single-line labels and a close button. Each child is placed by offset from the panel's top or
 * bottom edge. The constructor does all of the building and leaves the panel inactive. Toggle
 * shows or hides it and moves menu focus inside when it is shown, while Close only hides it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DradeNor.UI
{
    public class CreatorNotesPanel
    {
        private const string Email = "hello@studio.example";
        private const string Signature = "- NORTH FIELD STUDIO";

        private const string Article =
            "Thank you for playing DradeNor.\n\n" +
            "This is the first version I have ever put out — the alpha. You can play it from start to " +
            "finish, but it is nowhere near what I want it to be yet, and I would rather hand it to you " +
            "now and keep making it better than sit on it for another year.\n\n" +
            "I will be honest about where I am weak. Map design is not my strong suit. The world you " +
            "are running around in works, but it could be far more interesting, and that is where I am " +
            "looking for help. If you build maps, make art or music, or just have a good eye for what " +
            "is missing, I would like to hear from you.\n\n" +
            "The same goes for everyone playing. Any request, suggestion, tip or complaint is welcome — " +
            "tell me what felt bad, what you would add, what you would cut. I read all of it and I answer.";

        /// <summary>
        /// Every element created below is parented under this object, so activating or deactivating
        /// it shows or hides the whole panel.
        /// </summary>
        private readonly GameObject root;

        public CreatorNotesPanel(Transform canvas, Color accent)
        {
            root = new GameObject("Creator Notes Panel", typeof(RectTransform), typeof(Image));
            root.transform.SetParent(canvas, false);
            RectTransform rect = root.GetComponent<RectTransform>();
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(900f, 820f);
            // Anchored at the canvas centre, then shifted 120 units to the right.
            rect.anchoredPosition = new Vector2(120f, 0f);
            root.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.97f);

            HudLabel title = HudLabel.Create(rect, "Title", 40, HudAlign.Center, accent);
            RectTransform tr = title.RectTransform;
            // Top-stretch anchors with a top pivot make the width follow the panel, and the y
            // offset measures down from the panel's top edge.
            tr.anchorMin = new Vector2(0f, 1f); tr.anchorMax = new Vector2(1f, 1f);
            tr.pivot = new Vector2(0.5f, 1f);
            tr.sizeDelta = new Vector2(0f, 60f); tr.anchoredPosition = new Vector2(0f, -24f);
            title.Text = "CREATOR NOTES";

            HudLabel article = HudLabel.Create(rect, "Article", 21, HudAlign.UpperCenter, Color.white);
            RectTransform ar = article.RectTransform;
            ar.anchorMin = new Vector2(0f, 1f); ar.anchorMax = new Vector2(1f, 1f);
            ar.pivot = new Vector2(0.5f, 1f);
            // A width delta of -112 leaves 56 units of margin on each side. The block runs from y
            // -98 down to -588, which clears the email line starting at -604.
            ar.sizeDelta = new Vector2(-112f, 490f); ar.anchoredPosition = new Vector2(0f, -98f);
            article.AsParagraph();
            article.Text = Article;

            // The lines stack without overlapping: email from -604 to -638, closing from -650 to
            // -684, and signature from -694 to -728.
            Line(rect, "Email", -604f, 26, accent).Text = Email;
            Line(rect, "Closing", -650f, 21, Color.white).Text = "I hope you enjoy DradeNor, and everything I make after it.";
            Line(rect, "Signature", -694f, 22, new Color(1f, 1f, 1f, 0.8f)).Text = Signature;

            BuildClose(rect, accent);
            // The panel starts hidden, so IsOpen stays false until the first Toggle.
            root.SetActive(false);
        }

        public bool IsOpen => root != null && root.activeSelf;

        public void Toggle()
        {
            root.SetActive(!root.activeSelf);
            // Focus moves only on opening, not on closing.
            if (root.activeSelf) MenuNavigator.FocusInside(root.transform);
        }

        public void Close()
        {
            if (root != null) root.SetActive(false);
        }

        /// <summary>
        /// Uses the same top-stretch layout as the title. y is the label's top edge below the panel
        /// top, and each label is 34 units tall with 56 units of side margin.
        /// </summary>
        private static HudLabel Line(RectTransform parent, string name, float y, int size, Color color)
        {
            HudLabel label = HudLabel.Create(parent, name, size, HudAlign.Center, color);
            RectTransform r = label.RectTransform;
            r.anchorMin = new Vector2(0f, 1f); r.anchorMax = new Vector2(1f, 1f);
            r.pivot = new Vector2(0.5f, 1f);
            r.sizeDelta = new Vector2(-112f, 34f); r.anchoredPosition = new Vector2(0f, y);
            return label;
        }

        private void BuildClose(RectTransform parent, Color accent)
        {
            GameObject buttonObj = new GameObject("Close", typeof(RectTransform), typeof(Image), typeof(Button));
            buttonObj.transform.SetParent(parent, false);
            RectTransform r = buttonObj.GetComponent<RectTransform>();
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 0f);
            r.pivot = new Vector2(0.5f, 0f);
            // The button's bottom sits 24 units above the panel bottom, so its top is at 76. In an
            // 820-unit panel that is 744 units below the top, 16 units under the signature.
            r.sizeDelta = new Vector2(240f, 52f); r.anchoredPosition = new Vector2(0f, 24f);
            buttonObj.GetComponent<Image>().color = accent;
            // The button is only clickable while the panel is active, so Toggle here always hides
            // the panel.
            buttonObj.GetComponent<Button>().onClick.AddListener(Toggle);

            HudLabel label = HudLabel.Create(r, "Label", 24, HudAlign.Center, new Color(0.05f, 0.12f, 0.08f));
            RectTransform lr = label.RectTransform;
            lr.anchorMin = Vector2.zero; lr.anchorMax = Vector2.one;
            // Zero offsets with full anchors make the label exactly fill the button.
            lr.offsetMin = lr.offsetMax = Vector2.zero;
            label.Text = "CLOSE";
        }
    }
}
