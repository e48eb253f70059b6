// Stand-in for TextMeshPro's TMP_Text, TextMeshProUGUI and TextMeshPro (text as data; no glyphs are drawn).
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected float m_paragraphSpacing;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        private bool hasInstanceMaterial;

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? string.Empty;
        }

        // A new text takes the project's default font asset, as TMP does when it is added.
        public TMP_FontAsset font
        {
            get
            {
                if (m_fontAsset == null) m_fontAsset = TMP_Settings.defaultFontAsset;
                return m_fontAsset;
            }
            set
            {
                m_fontAsset = value;
                m_sharedMaterial = null;
                hasInstanceMaterial = false;
            }
        }

        // The material in use: the font's own until an instance is made or one is assigned.
        public Material fontSharedMaterial
        {
            get
            {
                if (m_sharedMaterial == null && font != null) m_sharedMaterial = font.material;
                return m_sharedMaterial;
            }
            set
            {
                m_sharedMaterial = value;
                hasInstanceMaterial = false;
            }
        }

        // Reading it gives this text its own copy of the material, as TMP does.
        public Material fontMaterial
        {
            get
            {
                if (!hasInstanceMaterial && fontSharedMaterial != null)
                {
                    m_sharedMaterial = new Material(fontSharedMaterial);
                    hasInstanceMaterial = true;
                }
                return m_sharedMaterial;
            }
            set
            {
                m_sharedMaterial = value;
                hasInstanceMaterial = value != null;
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set => m_fontSize = value;
        }

        public FontStyles fontStyle
        {
            get => m_fontStyle;
            set => m_fontStyle = value;
        }

        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        public float characterSpacing
        {
            get => m_characterSpacing;
            set => m_characterSpacing = value;
        }

        public float lineSpacing
        {
            get => m_lineSpacing;
            set => m_lineSpacing = value;
        }

        public float paragraphSpacing
        {
            get => m_paragraphSpacing;
            set => m_paragraphSpacing = value;
        }

        public bool enableWordWrapping
        {
            get => m_enableWordWrapping;
            set => m_enableWordWrapping = value;
        }

        public TextOverflowModes overflowMode
        {
            get => m_overflowMode;
            set => m_overflowMode = value;
        }

        // No glyph metrics here: an average advance of 0.55 em (0.6 bold) per character plus
        // the character spacing (in 1/100 em), over the longest line.
        public float preferredWidth
        {
            get
            {
                float advance = (m_fontStyle & FontStyles.Bold) != 0 ? 0.6f : 0.55f;
                float spacing = m_characterSpacing / 100f;
                int longest = 0;
                foreach (string line in m_text.Split('\n'))
                {
                    longest = Math.Max(longest, line.Length);
                }
                return longest * m_fontSize * advance + Math.Max(0, longest - 1) * m_fontSize * spacing;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    // The world-space text: sized in world units, laid out on its RectTransform.
    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : TMP_Text
    {
    }
}
