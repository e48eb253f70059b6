// Stand-in for TextMeshPro's TMP_InputField: the typed text shown through its text component (no caret or IME).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// This stub takes no typed keys and has none of TextMeshPro's events such as onValueChanged,
    /// onEndEdit or onSubmit, so its text changes only through the text setter.
    /// </summary>
    public class TMP_InputField : Selectable
    {
        public enum LineType
        {
            SingleLine = 0,
            MultiLineSubmit = 1,
            MultiLineNewline = 2,
        }

        public enum ContentType
        {
            Standard = 0,
            Autocorrected = 1,
            IntegerNumber = 2,
            DecimalNumber = 3,
            Alphanumeric = 4,
            Name = 5,
            EmailAddress = 6,
            Password = 7,
            Pin = 8,
            Custom = 9,
        }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private RectTransform m_TextViewport;
        [SerializeField] private TMP_Text m_TextComponent;
        [SerializeField] private Graphic m_Placeholder;
        [SerializeField] private float m_GlobalPointSize = 14f;
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;

        // Setting the text cuts it to the character limit (and to one line for a single-line
        // field), then shows it: masked for a password, the placeholder only while empty.
        public string text
        {
            get => m_Text;
            set
            {
                string next = value ?? string.Empty;
                if (m_LineType == LineType.SingleLine) next = next.Replace("\r", string.Empty).Replace("\n", string.Empty);
                if (m_CharacterLimit > 0 && next.Length > m_CharacterLimit) next = next.Substring(0, m_CharacterLimit);
                m_Text = next;
                UpdateLabel();
            }
        }

        public RectTransform textViewport
        {
            get => m_TextViewport;
            set => m_TextViewport = value;
        }

        public TMP_Text textComponent
        {
            get => m_TextComponent;
            set
            {
                m_TextComponent = value;
                UpdateLabel();
            }
        }

        public Graphic placeholder
        {
            get => m_Placeholder;
            set
            {
                m_Placeholder = value;
                UpdateLabel();
            }
        }

        public float pointSize
        {
            get => m_GlobalPointSize;
            set
            {
                m_GlobalPointSize = value;
                if (m_TextComponent != null) m_TextComponent.fontSize = value;
                if (m_Placeholder is TMP_Text placeholderText) placeholderText.fontSize = value;
            }
        }

        public LineType lineType
        {
            get => m_LineType;
            set => m_LineType = value;
        }

        public int characterLimit
        {
            get => m_CharacterLimit;
            set => m_CharacterLimit = value;
        }

        public ContentType contentType
        {
            get => m_ContentType;
            set
            {
                m_ContentType = value;
                UpdateLabel();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            UpdateLabel();
        }

        private void UpdateLabel()
        {
            if (m_TextComponent != null)
            {
                // The mask is always '*' here, whereas TextMeshPro's field masks with its settable
                // asteriskChar.
                m_TextComponent.text = m_ContentType == ContentType.Password || m_ContentType == ContentType.Pin
                    ? new string('*', m_Text.Length)
                    : m_Text;
            }
            if (m_Placeholder != null) m_Placeholder.enabled = m_Text.Length == 0;
        }
    }
}
