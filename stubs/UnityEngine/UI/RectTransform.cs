// Stand-in for UnityEngine's RectTransform (the engine cannot be had here): the UI layout numbers as data.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] private Vector2 m_AnchoredPosition = Vector2.zero;

        public Vector2 anchorMin
        {
            get => m_AnchorMin;
            set => m_AnchorMin = value;
        }

        public Vector2 anchorMax
        {
            get => m_AnchorMax;
            set => m_AnchorMax = value;
        }

        public Vector2 pivot
        {
            get => m_Pivot;
            set => m_Pivot = value;
        }

        public Vector2 sizeDelta
        {
            get => m_SizeDelta;
            set => m_SizeDelta = value;
        }

        public Vector2 anchoredPosition
        {
            get => m_AnchoredPosition;
            set => m_AnchoredPosition = value;
        }

        // The lower-left corner relative to the lower-left anchor.
        public Vector2 offsetMin
        {
            get => new Vector2(
                m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x,
                m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y);
            set
            {
                Vector2 offset = value - offsetMin;
                m_SizeDelta -= offset;
                m_AnchoredPosition += new Vector2(offset.x * (1f - m_Pivot.x), offset.y * (1f - m_Pivot.y));
            }
        }

        // The upper-right corner relative to the upper-right anchor.
        public Vector2 offsetMax
        {
            get => new Vector2(
                m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x),
                m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y));
            set
            {
                Vector2 offset = value - offsetMax;
                m_SizeDelta += offset;
                m_AnchoredPosition += new Vector2(offset.x * m_Pivot.x, offset.y * m_Pivot.y);
            }
        }

        // Stand-in only: this rectangle's corners in its root canvas's units (a 1920x1080
        // reference screen, origin lower left), laid out from the anchors up the hierarchy.
        internal void GetCanvasCorners(out Vector2 min, out Vector2 max)
        {
            RectTransform parentRect = parent as RectTransform;
            if (parentRect == null || GetComponent<Canvas>() != null)
            {
                min = Vector2.zero;
                max = RootSize();
                return;
            }

            parentRect.GetCanvasCorners(out Vector2 pMin, out Vector2 pMax);
            Vector2 pSize = pMax - pMin;
            Vector2 anchorLow = new Vector2(pMin.x + pSize.x * m_AnchorMin.x, pMin.y + pSize.y * m_AnchorMin.y);
            Vector2 anchorHigh = new Vector2(pMin.x + pSize.x * m_AnchorMax.x, pMin.y + pSize.y * m_AnchorMax.y);
            min = anchorLow + offsetMin;
            max = anchorHigh + offsetMax;
        }

        private Vector2 RootSize()
        {
            UnityEngine.UI.CanvasScaler scaler = GetComponent<UnityEngine.UI.CanvasScaler>();
            // Unity sizes a ScaleWithScreenSize canvas from the real screen, so it equals the
            // reference resolution only in the axis matchWidthOrHeight picks unless the aspects
            // agree. This stub returns the reference whole and ignores matchWidthOrHeight. Any
            // other mode gets a fixed 1920x1080.
            if (scaler != null && scaler.uiScaleMode == UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize)
            {
                return scaler.referenceResolution;
            }
            return new Vector2(1920f, 1080f);
        }
    }
}
