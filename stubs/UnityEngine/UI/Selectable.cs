// Stand-in for UnityEngine.UI's Selectable, Button and ColorBlock (no tinting is drawn).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f),
            fadeDuration = 0.1f,
        };
    }

    public class Selectable : UIBehaviour
    {
        // Enabled selectables on active objects, in the order they were enabled.
        private static readonly List<Selectable> selectables = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;

        /// <summary>
        /// Keeps enable order even after removals. Unity moves its last entry into a removed one's
        /// slot, so its order can differ.
        /// </summary>
        public static Selectable[] allSelectablesArray
        {
            get
            {
                selectables.RemoveAll(s => s == null);
                return selectables.ToArray();
            }
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        public ColorBlock colors
        {
            get => m_Colors;
            set => m_Colors = value;
        }

        // Interactable unless switched off here or by an enabled CanvasGroup above it.
        public virtual bool IsInteractable()
        {
            // Unlike Unity, no CanvasGroup can stop this walk by ignoring parent groups, so every
            // enabled group up to the root counts.
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled && !group.interactable) return false;
            }
            return true;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!selectables.Contains(this)) selectables.Add(this);
        }

        protected override void OnDisable()
        {
            selectables.Remove(this);
            base.OnDisable();
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += selectables.Clear;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        // The submit key (Enter) on the selected button, as sent by the input module.
        public virtual void OnSubmit(BaseEventData eventData)
        {
            Press();
        }

        private void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }
}
