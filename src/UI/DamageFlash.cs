using UnityEngine;
using UnityEngine.UI;
using DradeNor.Gameplay;

namespace DradeNor.UI
{
    /// <summary>
    /// Red vignette over the screen edges when the local player is hit, fading quickly. Fires when the
    /// local <see cref="PlayerSize"/> raises its Hurt event.
    /// </summary>
    public class DamageFlash : MonoBehaviour
    {
        [SerializeField] Color flashColor = new Color(0.85f, 0.05f, 0.05f);

        [Tooltip("Strength of a single hit's flash.")]
        [Range(0f, 1f)]
        [SerializeField] float strengthPerHit = 0.55f;

        [Tooltip("How much a big hit adds on top, per unit of energy lost.")]
        [SerializeField] float strengthPerEnergy = 1.5f;

        [SerializeField] float fadeSpeed = 1.8f;
        Image overlay;
        float strength;
        static Sprite vignetteSprite;

        void Awake() => Build();
        void OnEnable() => PlayerSize.Hurt += OnHurt;
        void OnDisable() => PlayerSize.Hurt -= OnHurt;

        void OnHurt(PlayerSize victim, float amount)
        {
            if (victim == null || victim != PlayerSize.Local) return; // destroyed, or not the local player
            strength = Mathf.Clamp01(strength + strengthPerHit + amount * strengthPerEnergy);
        }

        void Update()
        {
            if (overlay == null) return;
            if (strength > 0f) strength = Mathf.MoveTowards(strength, 0f, fadeSpeed * Time.deltaTime);
            var c = flashColor;
            c.a = strength;
            overlay.color = c;
            overlay.enabled = strength > 0.01f;
        }

        void Build()
        {
            var canvas = new GameObject("Damage Canvas", typeof(Canvas), typeof(CanvasScaler));
            canvas.transform.SetParent(transform, false);
            var c = canvas.GetComponent<Canvas>();
            c.renderMode = RenderMode.ScreenSpaceOverlay;
            c.sortingOrder = 101;
            var scaler = canvas.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);

            var img = new GameObject("Flash", typeof(RectTransform), typeof(Image));
            img.transform.SetParent(canvas.transform, false);
            var rt = img.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = rt.offsetMax = Vector2.zero;
            overlay = img.GetComponent<Image>();
            overlay.sprite = VignetteSprite();
            overlay.raycastTarget = false;
            overlay.enabled = false;
        }

        // A radial ramp instead of a hard rectangle: clear near the centre, red toward the corners, so
        // the flash reads as a vignette of damage without covering the middle of the view. The strength
        // multiplies on top, so this stays the shape of the flash rather than its brightness.
        static Sprite VignetteSprite()
        {
            if (vignetteSprite != null) return vignetteSprite;
            const int size = 256;
            var tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.name = "Damage Vignette";
            tex.wrapMode = TextureWrapMode.Clamp;
            var pixels = new Color32[size * size];
            var mid = new Vector2(size * 0.5f, size * 0.5f);
            var maxDist = size * 0.5f;
            for (int y = 0; y < size; y++)
                for (int x = 0; x < size; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), mid) / maxDist;
                    float a = Mathf.Clamp01(Mathf.Pow(Mathf.Clamp01(d), 1.8f));
                    pixels[y * size + x] = new Color32(255, 255, 255, (byte)(a * 255f));
                }
            tex.SetPixels32(pixels);
            tex.Apply();
            vignetteSprite = Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            return vignetteSprite;
        }
    }
}
