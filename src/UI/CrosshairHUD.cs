/*
 * Draws the centre-screen crosshair as ten coloured rects: four ticks and a dot, each with a
 * larger dark copy behind it. It listens to the static PlayerShooter.ShotFired event only while
 * enabled. Each shot widens the gap by a capped kick, and a shot that hit a player starts a short
 * colour flash. Every Update then decays the kick and the flash on scaled time, recolours the
 * front pieces and lays out all ten rects again. Time.deltaTime is scaled, so a paused game also
 * freezes the recovery.
 */
using UnityEngine;
using UnityEngine.UI;
using DradeNor.Gameplay;

namespace DradeNor.UI
{
    /// <summary>
    /// The mouselook crosshair and the most direct action feedback the game has. It tells the player
    /// where the next shot goes and whether the last one connected.
    ///
    /// Drawn in code: plain coloured rects, no sprites or textures.
    /// </summary>
    public class CrosshairHUD : MonoBehaviour
    {
        [Header("Shape")]
        [SerializeField] float gap = 10f;              // empty space at rest, so the target shows through
        [SerializeField] float tickLength = 14f;
        [SerializeField] float thickness = 3f;
        [SerializeField] float dotSize = 4f;           // the exact aim point, in the middle
        [Tooltip("Dark outline behind each piece, so the crosshair reads over pale ground.")]
        [SerializeField] float outline = 1.5f;

        [Header("Colour")]
        [SerializeField] Color color = Color.white;
        [SerializeField] Color outlineColor = new Color(0f, 0f, 0f, 0.65f);
        [SerializeField] Color hitColor = new Color(1f, 0.35f, 0.3f, 1f);
        [Tooltip("Seconds the hit flash lasts.")]
        [SerializeField] float hitFlashTime = 0.12f;

        [Header("Feel")]
        [Tooltip("Extra gap right after firing, which settles back.")]
        [SerializeField] float fireKick = 4f;
        [Tooltip("How wide the spread can ever get. Without a cap, holding fire pushes the crosshair open "
               + "faster than it recovers.")]
        [SerializeField] float maxKick = 10f;
        /// <summary>
        /// Pixels of kick removed per second. With the defaults, a full 10-pixel kick closes in
        /// 0.25 s.
        /// </summary>
        [SerializeField] float kickRecovery = 40f;

        /// <summary>
        /// The two arrays share one index: 0 up, 1 down, 2 left, 3 right, 4 dot.
        /// </summary>
        readonly RectTransform[] outlineRects = new RectTransform[5];
        readonly RectTransform[] pieceRects = new RectTransform[5];
        /// <summary>
        /// Holds only the front pieces. The outlines keep outlineColor and are never recoloured.
        /// </summary>
        Image[] pieceImages;
        float currentKick;
        float hitFlashRemaining;

        void Awake() => Build();

        void OnEnable() => PlayerShooter.ShotFired += OnShotFired;

        void OnDisable() => PlayerShooter.ShotFired -= OnShotFired;

        void OnShotFired(Vector3 from, Vector3 to, bool hitPlayer)
        {
            // With the defaults, three rapid shots give kicks of 4, 8 and then 10, which is the
            // cap.
            currentKick = Mathf.Min(currentKick + fireKick, maxKick);
            // A new hit restarts the full flash time rather than adding to what is left.
            if (hitPlayer) hitFlashRemaining = hitFlashTime;
        }

        void Update()
        {
            float dt = Time.deltaTime;
            currentKick = Mathf.MoveTowards(currentKick, 0f, kickRecovery * dt);
            // Can go slightly below zero. That is harmless because it is only ever tested with >
            // 0.
            if (hitFlashRemaining > 0f) hitFlashRemaining -= dt;

            Color pieceColor = hitFlashRemaining > 0f ? hitColor : color;
            for (int i = 0; i < pieceImages.Length; i++) pieceImages[i].color = pieceColor;

            Layout();
        }

        void Build()
        {
            var canvas = new GameObject("Crosshair Canvas", typeof(Canvas), typeof(CanvasScaler));
            canvas.transform.SetParent(transform, false);
            var c = canvas.GetComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorts below the damage flash canvas, which uses order 101, so that red overlay draws
            // over the crosshair.
            c.sortingOrder = 100;
            var scaler = canvas.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            // Outlines first, so the pieces in front are simply drawn over them.
            pieceImages = new Image[5];
            for (int i = 0; i < 5; i++)
                outlineRects[i] = CreatePiece(canvas.transform, $"Outline {i}", outlineColor, out _);
            // Index 4 is the dot. The front pieces start in the normal colour until the first
            // Update recolours them.
            for (int i = 0; i < 5; i++)
                pieceRects[i] = CreatePiece(canvas.transform, i < 4 ? $"Tick {i}" : "Dot", color,
                                            out pieceImages[i]);
        }

        RectTransform CreatePiece(Transform parent, string pieceName, Color pieceColor, out Image image)
        {
            var obj = new GameObject(pieceName, typeof(RectTransform), typeof(Image));
            obj.transform.SetParent(parent, false);
            var rt = obj.GetComponent<RectTransform>();
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0.5f);   // centre of the screen
            rt.pivot = new Vector2(0.5f, 0.5f);
            image = obj.GetComponent<Image>();
            image.color = pieceColor;
            image.raycastTarget = false;
            return rt;
        }

        /// <summary>
        /// Positions are set every frame so the kick shows. Each outline is its piece's rect grown by
        /// the outline width on every side.
        /// </summary>
        void Layout()
        {
            // Distance from the centre to the middle of each tick. With the defaults and no kick
            // this is 10 + 7 = 17, so a tick spans 10 to 24 pixels out.
            float reach = gap + currentKick + tickLength * 0.5f;
            var vertical = new Vector2(thickness, tickLength);
            var horizontal = new Vector2(tickLength, thickness);
            var dot = new Vector2(dotSize, dotSize);
            // Covers both sides of each axis: an outline of 1.5 adds 3 pixels to the width and to
            // the height.
            var grow = new Vector2(outline * 2f, outline * 2f);

            Place(0, vertical, new Vector2(0f, reach), grow);     // up
            Place(1, vertical, new Vector2(0f, -reach), grow);    // down
            Place(2, horizontal, new Vector2(-reach, 0f), grow);  // left
            Place(3, horizontal, new Vector2(reach, 0f), grow);   // right
            Place(4, dot, Vector2.zero, grow);
        }

        void Place(int index, Vector2 sizeDelta, Vector2 position, Vector2 outlineGrow)
        {
            Set(pieceRects[index], sizeDelta, position);
            // Both rects pivot at their centre, so the same position keeps the outline evenly
            // around the piece.
            Set(outlineRects[index], sizeDelta + outlineGrow, position);
        }

        static void Set(RectTransform rect, Vector2 sizeDelta, Vector2 position)
        {
            rect.sizeDelta = sizeDelta;
            rect.anchoredPosition = position;
        }
    }
}
