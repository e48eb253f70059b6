using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// Gives the menus a coloured outline around whichever button is selected, and
    /// keeps that outline on the selected button as it changes.
    ///
    /// Built at runtime so no scene wiring is needed.
    /// </summary>
    public class MenuNavigator : MonoBehaviour
    {
        [Tooltip("Colour of the frame drawn around the selected button.")]
        [SerializeField] private Color highlightColor = new Color(0.15f, 1f, 0.45f);
        [Tooltip("How far the frame sits outside the button, in pixels.")]
        [SerializeField] private float padding = 6f;

        private RectTransform frame;
        private Image frameImage;
        private GameObject current;
        private static Sprite frameSprite;

        private void Start()
        {
            EnsureEventSystem();
            BuildFrame();
        }

        private void LateUpdate()
        {
            EventSystem es = EventSystem.current;
            if (es == null) return;

            GameObject selected = es.currentSelectedGameObject;
            if (selected == null || !selected.activeInHierarchy)
            {
                selected = FirstSelectable();
                if (selected != null) es.SetSelectedGameObject(selected);
            }

            if (selected == null)
            {
                Hide();
                return;
            }

            if (selected != current)
            {
                current = selected;
                Attach(selected.GetComponent<RectTransform>());
            }

            Follow();
        }

        /// <summary>
        /// Move the frame under the selected button's parent, at the button's place
        /// in the sibling order.
        /// </summary>
        private void Attach(RectTransform target)
        {
            if (frame == null || target == null) return;

            frame.gameObject.SetActive(true);
            frame.SetParent(target.parent, false);
            frame.SetSiblingIndex(target.GetSiblingIndex());
        }

        private void Follow()
        {
            if (frame == null || current == null) return;

            RectTransform rt = current.GetComponent<RectTransform>();
            if (rt == null) return;

            frame.anchorMin = rt.anchorMin;
            frame.anchorMax = rt.anchorMax;
            frame.pivot = rt.pivot;
            frame.anchoredPosition = rt.anchoredPosition;
            frame.sizeDelta = rt.sizeDelta + Vector2.one * (padding * 2f);

            float pulse = 0.65f + Mathf.PingPong(Time.unscaledTime * 0.8f, 0.35f);
            Color c = highlightColor;
            c.a = pulse;
            frameImage.color = c;
        }

        private void Hide()
        {
            current = null;
            if (frame != null) frame.gameObject.SetActive(false);
        }

        /// <summary>
        /// Put the keyboard/controller focus on the first selectable inside a newly
        /// opened page, so its first button is outlined straight away.
        /// </summary>
        public static void FocusInside(Transform root)
        {
            if (root == null || EventSystem.current == null) return;
            foreach (Selectable selectable in root.GetComponentsInChildren<Selectable>(false))
            {
                if (!selectable.IsInteractable()) continue;
                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                return;
            }
        }

        private static GameObject FirstSelectable()
        {
            foreach (Selectable selectable in Selectable.allSelectablesArray)
            {
                if (selectable == null || !selectable.IsInteractable()) continue;
                if (!selectable.gameObject.activeInHierarchy) continue;
                return selectable.gameObject;
            }
            return null;
        }

        private void BuildFrame()
        {
            GameObject obj = new GameObject("Selection Frame", typeof(RectTransform), typeof(Image));
            frame = obj.GetComponent<RectTransform>();
            frameImage = obj.GetComponent<Image>();
            frameImage.sprite = FrameSprite();
            frameImage.type = Image.Type.Sliced;
            frameImage.color = highlightColor;
            frameImage.raycastTarget = false;
            obj.SetActive(false);
        }

        /// <summary>
        /// A sliced square outline with a transparent middle, so the frame keeps its
        /// edge thickness at any button size.
        /// </summary>
        private static Sprite FrameSprite()
        {
            if (frameSprite != null) return frameSprite;

            const int size = 32;
            const int border = 3;

            Color32[] pixels = new Color32[size * size];
            Color32 solid = new Color32(255, 255, 255, 255);
            Color32 clear = new Color32(255, 255, 255, 0);

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    bool onEdge = x < border || y < border
                               || x >= size - border || y >= size - border;
                    pixels[y * size + x] = onEdge ? solid : clear;
                }
            }

            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.name = "Selection Frame";
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.filterMode = FilterMode.Bilinear;
            tex.SetPixels32(pixels);
            tex.Apply();

            float slice = border * 2f;
            frameSprite = Sprite.Create(tex, new Rect(0, 0, size, size),
                new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect,
                new Vector4(slice, slice, slice, slice));
            return frameSprite;
        }

        /// <summary>
        /// Input System needs an InputSystemUIInputModule to drive selection with a
        /// controller; scenes built by hand usually only have an EventSystem.
        /// </summary>
        private static void EnsureEventSystem()
        {
            if (Object.FindAnyObjectByType<EventSystem>() != null) return;

            new GameObject("EventSystem", typeof(EventSystem),
                typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
        }
    }
}
