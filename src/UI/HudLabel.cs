/*
 * Wraps one HUD text element that is either a TextMeshProUGUI or a legacy UI Text, chosen once by
 * Create when its GameObject is built. Exactly one backing field is set. Every property and method
 * tries tmp first and otherwise works on legacy, so callers never deal with the difference. Create
 * also gives every label the same look: bold, non-wrapping text that ignores raycasts, drawn with
 * a dark outline plus an underlay or drop shadow.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// UpperLeft has no arm of its own in Create, so it is drawn centred like Center.
    /// </summary>
    public enum HudAlign { UpperLeft, UpperCenter, Center, LowerCenter }

    /// <summary>
    /// One piece of HUD text, whatever is available.
    ///
    /// Uses TextMeshPro when TMP_Settings carries a default font asset; otherwise it
    /// falls back to a plain UnityEngine.UI.Text so the HUD is never dark.
    /// </summary>
    public class HudLabel
    {
        /// <summary>
        /// Exactly one of these is non-null; Create's two calls to the private constructor each
        /// pass null for the other.
        /// </summary>
        private readonly TextMeshProUGUI tmp;
        private readonly Text legacy;

        /// <summary>
        /// The label's own RectTransform, exposed so callers can anchor, size and position it.
        /// </summary>
        public RectTransform RectTransform { get; }

        public string Text
        {
            get => tmp != null ? tmp.text : legacy.text;
            set { if (tmp != null) tmp.text = value; else legacy.text = value; }
        }

        public Color Color
        {
            get => tmp != null ? tmp.color : legacy.color;
            set { if (tmp != null) tmp.color = value; else legacy.color = value; }
        }

        /// <summary>
        /// Write-only; toggles the text component rather than the GameObject.
        /// </summary>
        public bool Enabled
        {
            set { if (tmp != null) tmp.enabled = value; else legacy.enabled = value; }
        }

        public void AlignLeft()
        {
            if (tmp != null) tmp.alignment = TextAlignmentOptions.MidlineLeft;
            else legacy.alignment = TextAnchor.MiddleLeft;
        }

        /// <summary>
        /// Turns a label built by Create into a left-aligned, top-anchored wrapping block whose
        /// extra lines run past the rect's bottom instead of being cut off. The TMP branch also
        /// resets the bold style and letter spacing that Create set.
        /// </summary>
        public void AsParagraph()
        {
            if (tmp != null)
            {
                tmp.alignment = TextAlignmentOptions.TopLeft;
                tmp.enableWordWrapping = true;
                tmp.overflowMode = TextOverflowModes.Overflow;
                tmp.fontStyle = FontStyles.Normal;
                tmp.characterSpacing = 0f;
                tmp.lineSpacing = 8f;
                tmp.paragraphSpacing = 10f;
            }
            else
            {
                legacy.alignment = TextAnchor.UpperLeft;
                legacy.fontStyle = FontStyle.Normal;
                legacy.horizontalOverflow = HorizontalWrapMode.Wrap;
                legacy.verticalOverflow = VerticalWrapMode.Overflow;
            }
        }

        public void AlignRight()
        {
            if (tmp != null) tmp.alignment = TextAlignmentOptions.MidlineRight;
            else legacy.alignment = TextAnchor.MiddleRight;
        }

        private HudLabel(TextMeshProUGUI tmp, Text legacy, RectTransform rect)
        {
            this.tmp = tmp;
            this.legacy = legacy;
            RectTransform = rect;
        }

        public static HudLabel Create(Transform parent, string name, int fontSize, HudAlign align, Color color)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var rect = go.GetComponent<RectTransform>();

            // TMP is used only when its settings asset is loaded and names a default font;
            // otherwise the label is built on the legacy Text below.
            if (TMP_Settings.instance != null && TMP_Settings.defaultFontAsset != null)
            {
                var label = go.AddComponent<TextMeshProUGUI>();
                label.fontSize = fontSize;
                label.color = color;
                // Only UpperCenter and LowerCenter map to top and bottom; every other value is
                // centred.
                label.alignment = align switch
                {
                    HudAlign.UpperCenter => TextAlignmentOptions.Top,
                    HudAlign.LowerCenter => TextAlignmentOptions.Bottom,
                    _ => TextAlignmentOptions.Center,
                };
                label.fontStyle = FontStyles.Bold;
                label.characterSpacing = 4f;
                // With no wrapping and overflow on, long text spills past the rect instead of
                // breaking onto new lines or being clipped.
                label.enableWordWrapping = false;
                label.overflowMode = TextOverflowModes.Overflow;
                label.raycastTarget = false;

                // A hard dark outline so the text cannot disappear against the sky
                // or the sand. Instancing the material keeps it off the shared asset.
                label.fontMaterial = new Material(label.fontMaterial);
                // Outline and underlay are switched on as shader keywords on the instanced
                // material, and their width, softness and offset are set as material properties.
                label.fontMaterial.EnableKeyword(ShaderUtilities.Keyword_Outline);
                label.fontMaterial.SetFloat(ShaderUtilities.ID_OutlineWidth, 0.18f);
                label.fontMaterial.SetColor(ShaderUtilities.ID_OutlineColor, new Color(0f, 0f, 0f, 0.95f));
                label.fontMaterial.EnableKeyword(ShaderUtilities.Keyword_Underlay);
                label.fontMaterial.SetFloat(ShaderUtilities.ID_UnderlaySoftness, 0.25f);
                label.fontMaterial.SetFloat(ShaderUtilities.ID_UnderlayOffsetY, -0.25f);

                return new HudLabel(label, null, rect);
            }

            var text = go.AddComponent<Text>();
            // LegacyRuntime.ttf is Unity's built-in runtime font, so the fallback needs no font
            // asset in the project.
            text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            text.fontSize = fontSize;
            text.color = color;
            text.fontStyle = FontStyle.Bold;
            text.alignment = align switch
            {
                HudAlign.UpperCenter => TextAnchor.UpperCenter,
                HudAlign.LowerCenter => TextAnchor.LowerCenter,
                _ => TextAnchor.MiddleCenter,
            };
            // Overflow on both axes keeps the text from being wrapped or clipped by the rect,
            // matching the TMP branch.
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;
            text.raycastTarget = false;

            // Outline draws dark copies 2 units around the glyphs, and Shadow adds a fainter copy
            // 3 right and 4 down, matching the TMP outline and underlay.
            var outline = go.AddComponent<Outline>();
            outline.effectColor = new Color(0f, 0f, 0f, 0.95f);
            outline.effectDistance = new Vector2(2f, -2f);

            var shadow = go.AddComponent<Shadow>();
            shadow.effectColor = new Color(0f, 0f, 0f, 0.5f);
            shadow.effectDistance = new Vector2(3f, -4f);

            return new HudLabel(null, text, rect);
        }
    }
}
