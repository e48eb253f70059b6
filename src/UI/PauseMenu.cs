using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

namespace DradeNor.UI
{
    /// <summary>
    /// Escape pauses play and shows the settings; Escape again, or the panel's CLOSE, carries
    /// on. While it is open the player neither moves, fires nor looks around.
    /// </summary>
    public class PauseMenu : MonoBehaviour
    {
        private static readonly Color accentColor = new Color(0.15f, 1f, 0.45f);

        // The scene's menu. Unity's == null makes IsOpen false once it is destroyed.
        private static PauseMenu current;

        private SettingsPanel settings;
        private bool cursorFree;

        /// <summary>True exactly while the settings are showing.</summary>
        public static bool IsOpen => current != null && current.settings != null && current.settings.IsOpen;

        private void Awake()
        {
            current = this;
            settings = new SettingsPanel(BuildCanvas(), accentColor);
        }

        private void Update()
        {
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                settings.Toggle();
            }

            // Follows the panel rather than the key, so its CLOSE button locks the cursor too.
            if (settings.IsOpen == cursorFree) return;
            cursorFree = settings.IsOpen;
            Cursor.lockState = cursorFree ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = cursorFree;
        }

        private Transform BuildCanvas()
        {
            GameObject go = new GameObject("Pause Canvas",
                typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            go.transform.SetParent(transform, false);

            Canvas canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 300; // over the HUD and the match end screen

            CanvasScaler scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            if (FindAnyObjectByType<UnityEngine.EventSystems.EventSystem>() == null)
            {
                new GameObject("EventSystem",
                    typeof(UnityEngine.EventSystems.EventSystem),
                    typeof(InputSystemUIInputModule));
            }

            return go.transform;
        }
    }
}
