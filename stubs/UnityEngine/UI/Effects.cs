// Stand-in for UnityEngine.UI's CanvasScaler, GraphicRaycaster, RectMask2D and the Shadow/Outline mesh effects (data only).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
            ConstantPhysicalSize = 2,
        }

        [SerializeField] private ScaleMode m_UiScaleMode = ScaleMode.ConstantPixelSize;
        [SerializeField] private Vector2 m_ReferenceResolution = new Vector2(800f, 600f);
        [SerializeField] private float m_MatchWidthOrHeight;

        public ScaleMode uiScaleMode
        {
            get => m_UiScaleMode;
            set => m_UiScaleMode = value;
        }

        public Vector2 referenceResolution
        {
            get => m_ReferenceResolution;
            set => m_ReferenceResolution = value;
        }

        public float matchWidthOrHeight
        {
            get => m_MatchWidthOrHeight;
            set => m_MatchWidthOrHeight = value;
        }
    }

    /// <summary>
    /// Empty in this stub: Unity's GraphicRaycaster finds the graphics under a pointer, while this
    /// one has no raycast at all.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
    }

    /// <summary>
    /// Only stores its settings; Unity's Shadow adds offset copies of the mesh.
    /// </summary>
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);

        public Color effectColor
        {
            get => m_EffectColor;
            set => m_EffectColor = value;
        }

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set => m_EffectDistance = value;
        }
    }

    public class Outline : Shadow
    {
    }
}
