using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using DradeNor.Gameplay;
using DradeNor.Player;

namespace DradeNor.UI
{
    /// <summary>
    /// Eliminated players stay in the match: this switches their camera to follow
    /// one of the remaining players and cycles with left/right.
    /// </summary>
    public class Spectator : MonoBehaviour
    {
        public static Spectator Instance { get; private set; }
        public bool IsWatching { get; private set; }

        private ThirdPersonCamera view;
        private HudLabel banner;
        private PlayerSize watching;
        private int index;

        /// <summary>
        /// The last Spectator to wake becomes Instance. OnDestroy clears it only if it is still
        /// this one.
        /// </summary>
        private void Awake() => Instance = this;
        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        public void Begin()
        {
            // Repeat calls while already spectating are ignored.
            if (IsWatching) return;
            view = FindAnyObjectByType<ThirdPersonCamera>();
            // Without a camera, spectating does not start, and Begin can be called again later.
            if (view == null) return;
            IsWatching = true;
            EnsureBanner();
            // A step of 0 keeps the previous index, wrapped into the current list size.
            Next(0);
        }

        public void Stop()
        {
            IsWatching = false;
            // The banner is only hidden, and EnsureBanner re-enables it on the next Begin.
            if (banner != null) banner.Enabled = false;
        }

        private void Update()
        {
            if (!IsWatching) return;

            // Whoever we were following is gone or eliminated. The rebuilt list closes up over
            // them, so the next player now stands at the same index.
            if (watching == null || watching.IsEliminated)
            {
                Next(0);
                return;
            }

            Keyboard keyboard = Keyboard.current;
            Gamepad pad = Gamepad.current;
            bool right = (keyboard != null && (keyboard.spaceKey.wasPressedThisFrame || keyboard.dKey.wasPressedThisFrame))
                      || (pad != null && pad.rightShoulder.wasPressedThisFrame);
            bool left = (keyboard != null && keyboard.aKey.wasPressedThisFrame)
                     || (pad != null && pad.leftShoulder.wasPressedThisFrame);
            // If both directions are pressed in the same frame, right wins.
            if (right) Next(1);
            else if (left) Next(-1);
        }

        private void Next(int step)
        {
            // The list is rebuilt on every call, so players who joined or were eliminated since
            // the last switch are included or dropped. The local player is never a target.
            List<PlayerSize> targets = new List<PlayerSize>();
            foreach (PlayerSize player in PlayerSize.All)
            {
                if (player == null || player.IsEliminated || player == PlayerSize.Local) continue;
                targets.Add(player);
            }

            // With nobody to follow, watching becomes null, so Update calls Next(0) again every
            // frame until a player appears. The camera keeps its last target meanwhile.
            if (targets.Count == 0)
            {
                watching = null;
                if (banner != null) banner.Text = "NOBODY LEFT TO WATCH";
                return;
            }

            // C#'s % keeps the sign of the left side, so the remainder is shifted back into range.
            // Example: index 0, step -1, 3 targets gives ((-1 % 3) + 3) % 3 = 2, which wraps to
            // the last target.
            index = ((index + step) % targets.Count + targets.Count) % targets.Count;
            watching = targets[index];
            view.SetTarget(watching.transform);
            ShowName();
        }

        private void ShowName()
        {
            if (banner == null) return;
            string who = "PLAYER";
            // Falls back to "PLAYER" when there is no identity component or the name is empty.
            if (watching != null && watching.TryGetComponent<Networking.PlayerVoiceIdentity>(out var id))
            {
                string name = id.DisplayName.ToString();
                if (!string.IsNullOrEmpty(name)) who = name.ToUpperInvariant();
            }
            banner.Enabled = true;
            banner.Text = "WATCHING " + who + "     [SPACE] NEXT";
        }

        private void EnsureBanner()
        {
            if (banner != null)
            {
                banner.Enabled = true;
                return;
            }

            GameObject canvasGo = new GameObject("Spectator", typeof(Canvas), typeof(CanvasScaler));
            canvasGo.transform.SetParent(transform, false);
            Canvas canvas = canvasGo.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A sort order of 240 draws this above overlay canvases with a lower order.
            canvas.sortingOrder = 240;
            CanvasScaler scaler = canvasGo.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);

            banner = HudLabel.Create(canvasGo.transform, "Watching", 28, HudAlign.Center, new Color(0.15f, 1f, 0.45f, 0.95f));
            RectTransform rt = banner.RectTransform;
            rt.anchorMin = rt.anchorMax = new Vector2(0.5f, 0f);
            rt.pivot = new Vector2(0.5f, 0f);
            rt.sizeDelta = new Vector2(900f, 40f);
            // With a 1080p reference, the banner sits 150 units above the bottom edge at any
            // screen size.
            rt.anchoredPosition = new Vector2(0f, 150f);
        }
    }
}
