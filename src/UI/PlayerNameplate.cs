using Fusion;
using TMPro;
using UnityEngine;
using DradeNor.Gameplay;
using DradeNor.Networking;

namespace DradeNor.UI
{
    // A name above every player's head, seen by everyone.
    //
    // It is a TextMeshPro child of the player, so it follows them and is scaled by their
    // size. There is no backing plate, only some letters with an outline.
    //
    // Whose name shows is the networked identity the prefab already carries for the
    // voice. Your own name is hidden unless showForSelf is on.
    [RequireComponent(typeof(PlayerSize))]
    public class PlayerNameplate : MonoBehaviour
    {
        [Header("Placement")]
        [Tooltip("Height above the player, scaled by their size.")]
        [SerializeField] private float height = 2.4f;

        // Scaled by the player, so this is the size at normal scale.
        [SerializeField] private float fontSize = 2.6f;

        [Header("Visibility")]
        [Tooltip("Past this distance the nameplate fades out.")]
        [SerializeField] private float visibleDistance = 45f;

        [Tooltip("Show your own name above your own head.")]
        [SerializeField] private bool showForSelf;

        [Tooltip("Size of the speaker icon, as a fraction of the name's size.")]
        [SerializeField] private float speakerIconScale = 0.2f;

        [Header("Colour")]
        [SerializeField] private Color nameColor = new Color(1f, 1f, 1f, 0.9f);
        [SerializeField] private Color speakingColor = new Color(0.45f, 1f, 0.55f);

        private PlayerSize size;
        private PlayerVoiceIdentity identity;
        private TextMeshPro label;
        private Transform plate;

        private bool speaking;
        private bool rebuildAttempted;
        private float nextSpeakingCheck;
        private SpriteRenderer speakerIcon;
        private static Sprite speakerSprite;
        private Material plateMaterial;

        private void Awake()
        {
            size = GetComponent<PlayerSize>();
            TryGetComponent(out identity);
            Build();
        }

        // The outline material is this nameplate's own, so it goes with it.
        private void OnDestroy()
        {
            if (plateMaterial != null) Destroy(plateMaterial);
        }

        private void Build()
        {
            if (TMP_Settings.instance == null || TMP_Settings.defaultFontAsset == null)
            {
                // No font means the text would render nothing.
                enabled = false;
                return;
            }

            var root = new GameObject("Nameplate");
            label = root.AddComponent<TextMeshPro>();
            plate = root.transform;
            plate.SetParent(transform, false);

            label.alignment = TextAlignmentOptions.Center;
            label.fontSize = fontSize;
            label.color = nameColor;
            label.enableWordWrapping = false;
            label.overflowMode = TextOverflowModes.Overflow;
            label.rectTransform.sizeDelta = new Vector2(10f, 2f);

            // TMP's own outline keyword. Applying it to the shared font material would
            // make every other text in the scene an outlined one as well.
            label.fontMaterial = plateMaterial = new Material(label.fontMaterial);
            label.fontMaterial.EnableKeyword(ShaderUtilities.Keyword_Outline);
            label.fontMaterial.SetFloat(ShaderUtilities.ID_OutlineWidth, 0.2f);
            label.fontMaterial.SetColor(ShaderUtilities.ID_OutlineColor, new Color(0f, 0f, 0f, 1f));

            // A sprite beside the name while its owner is using their mic. As a child
            // of the plate it is placed and scaled along with the name.
            var icon = new GameObject("Speaker Icon");
            icon.transform.SetParent(plate, false);
            speakerIcon = icon.AddComponent<SpriteRenderer>();
            speakerIcon.sprite = SpeakerSprite();
            speakerIcon.color = speakingColor;
            speakerIcon.sortingOrder = 5;
            icon.transform.localScale = Vector3.one * (fontSize * speakerIconScale);
            speakerIcon.enabled = false;
        }

        // Drawn once rather than shipping an art file for it.
        private static Sprite SpeakerSprite()
        {
            if (speakerSprite != null)
                return speakerSprite;

            const int size = 64;
            var pixels = new Color32[size * size];
            var clear = new Color32(255, 255, 255, 0);
            var ink = new Color32(255, 255, 255, 255);

            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = clear;

            Vector2 wave = new Vector2(0.42f, 0.5f) * size;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float u = x / (float)size;
                    float v = y / (float)size;

                    // The speaker's body is a square; its cone widens to the right.
                    bool body = false;
                    if (u > 0.16f && u < 0.34f && Mathf.Abs(v - 0.5f) < 0.14f)
                        body = true;
                    if (u >= 0.34f && u < 0.52f && Mathf.Abs(v - 0.5f) < (u - 0.34f) * 1.9f + 0.14f)
                        body = true;

                    // Two arcs for the sound waves.
                    float d = Vector2.Distance(new Vector2(x, y), wave) / size;
                    if (u > 0.55f && Mathf.Abs(v - 0.5f) < 0.34f)
                    {
                        if (Mathf.Abs(d - 0.22f) < 0.035f || Mathf.Abs(d - 0.33f) < 0.035f)
                            body = true;
                    }

                    if (body)
                        pixels[y * size + x] = ink;
                }
            }

            var texture = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texture.name = "Speaker Icon";
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            texture.SetPixels32(pixels);
            texture.Apply();

            speakerSprite = Sprite.Create(texture, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            return speakerSprite;
        }

        private void LateUpdate()
        {
            if (plate == null || label == null)
            {
                // Something removed it. Build once more rather than not at all.
                if (rebuildAttempted)
                {
                    enabled = false;
                    return;
                }

                rebuildAttempted = true;
                Build();
                if (plate == null || label == null)
                {
                    Debug.LogWarning($"PlayerNameplate: could not build a nameplate " +
                        $"(plate {(plate == null ? "missing" : "ok")}, label {(label == null ? "missing" : "ok")}, " +
                        $"TMP font {(TMP_Settings.instance == null ? "no settings" : TMP_Settings.defaultFontAsset == null ? "none" : "ok")}). " +
                        $"Names are off for this player.", this);
                    enabled = false;
                    return;
                }
            }

            if (size.Object == null || !size.Object.IsValid || size.IsEliminated)
            {
                label.enabled = false;
                if (speakerIcon != null) speakerIcon.enabled = false;
                return;
            }

            var camera = Camera.main;
            bool isLocal = size == PlayerSize.Local;
            if (camera == null || (isLocal && !showForSelf))
            {
                label.enabled = false;
                if (speakerIcon != null) speakerIcon.enabled = false;
                return;
            }

            float distance = Vector3.Distance(camera.transform.position, transform.position);
            if (distance > visibleDistance)
            {
                label.enabled = false;
                if (speakerIcon != null) speakerIcon.enabled = false;
                return;
            }
            label.enabled = true;

            float s = Mathf.Max(0.5f, size.Size);
            plate.localPosition = Vector3.up * (height * s);
            plate.localScale = Vector3.one * s;
            // The same direction the camera looks, so the text reads flat on screen.
            plate.forward = camera.transform.forward;

            UpdateText();

            float fade = 1f - Mathf.Clamp01((distance - visibleDistance * 0.6f) / (visibleDistance * 0.4f));
            var c = speaking ? speakingColor : nameColor;
            c.a *= fade;
            label.color = c;
        }

        private void UpdateText()
        {
            string name = identity != null && !string.IsNullOrEmpty(identity.DisplayName.ToString())
                ? identity.DisplayName.ToString() : "Player";

            // Checked ten times a second: enough to light up quickly, and not worth a
            // check every frame.
            if (Time.unscaledTime >= nextSpeakingCheck)
            {
                nextSpeakingCheck = Time.unscaledTime + 0.1f;
                speaking = identity != null && VivoxProximityVoice.Instance != null
                    && VivoxProximityVoice.Instance.IsSpeaking(identity.VoiceId.ToString());
            }

            if (label.text != name)
                label.text = name;

            if (speakerIcon == null)
                return;

            speakerIcon.enabled = speaking;
            if (speaking)
            {
                // To the left of the name, which stays centred. Measured from the
                // name's actual width.
                float half = label.preferredWidth * 0.5f;
                float pad = fontSize * speakerIconScale * 0.9f;
                speakerIcon.transform.localPosition = new Vector3(-(half + pad), 0f);
                speakerIcon.color = speakingColor;
            }
        }
    }
}
