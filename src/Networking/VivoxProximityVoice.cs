using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DradeNor.Gameplay;
using Fusion;
using Unity.Services.Vivox;
using UnityEngine;

namespace DradeNor.Networking
{
    /// <summary>
    /// Proximity voice: talk to players near you. They hear you, and you hear them.
    ///
    ///   * waits for PlayerProfile to finish signing in, because the voice account is the
    ///     signed-in player, then initialises Vivox and logs in under the profile's name
    ///   * joins one positional channel per Fusion session, so everyone in the same match
    ///     is in the same channel and distance decides who hears whom
    ///   * sends the local character's position and the camera's (the listener) every frame
    ///   * leaves the channel and logs out when destroyed; the next scene's copy logs in again
    /// </summary>
    public class VivoxProximityVoice : MonoBehaviour
    {
        [Header("Hearing")]
        [Tooltip("Beyond this distance a speaker cannot be heard at all.")]
        [SerializeField] private int audibleDistance = 32;
        [Tooltip("Within this distance a speaker is heard at full volume.")]
        [SerializeField] private int conversationalDistance = 1;
        [Tooltip("How quickly the volume falls off between the two distances.")]
        [SerializeField] private float audioFadeIntensity = 1f;
        [SerializeField] private AudioFadeModel audioFadeModel = AudioFadeModel.InverseByDistance;

        [Header("Connecting")]
        [Tooltip("Seconds to wait before trying again after a failed connection.")]
        [SerializeField] private float retryDelay = 5f;

        // The previous scene's copy may still be leaving when this one starts.
        private static Task leaving = Task.CompletedTask;

        private bool connecting;
        private bool destroyed;
        private bool serviceReady;
        private bool loggedIn;
        private float nextAttempt;
        private string accountId = string.Empty;
        private string channelName;

        // Null until the player picks, so a new scene's copy keeps whatever the last one set.
        private bool? selfMuted;
        private bool? othersMuted;

        public static VivoxProximityVoice Instance { get; private set; }

        /// <summary>The Vivox account this player is logged into, or empty before login.</summary>
        public static string LocalPlayerId => Instance != null ? Instance.accountId : string.Empty;

        /// <summary>The name other players see beside this player's voice.</summary>
        public static string LocalDisplayName => PlayerProfile.DisplayName;

        /// <summary>True while in the session's voice channel.</summary>
        public bool IsConnected =>
            channelName != null && VivoxService.Instance.ActiveChannels.ContainsKey(channelName);

        public bool IsSelfMuted => selfMuted ?? (serviceReady && VivoxService.Instance.IsInputDeviceMuted);

        public bool AreOthersMuted => othersMuted ?? (serviceReady && VivoxService.Instance.IsOutputDeviceMuted);

        /// <summary>
        /// The last VivoxProximityVoice to wake becomes Instance. OnDestroy clears it only if it
        /// is still this one.
        /// </summary>
        private void Awake() => Instance = this;

        private void Start()
        {
            // The menu normally signs in. Asking again is free, and covers starting in a
            // later scene.
            _ = PlayerProfile.EnsureSignedIn();
        }

        public void SetSelfMuted(bool muted)
        {
            selfMuted = muted;
            ApplyMutes();
        }

        public void SetOthersMuted(bool muted)
        {
            othersMuted = muted;
            ApplyMutes();
        }

        /// <summary>True while the participant logged in as <paramref name="voiceId"/> is talking.</summary>
        public bool IsSpeaking(string voiceId)
        {
            if (string.IsNullOrEmpty(voiceId) || !IsConnected)
            {
                return false;
            }

            var participants = VivoxService.Instance.ActiveChannels[channelName];
            return participants.Any(p => p.PlayerId == voiceId && p.SpeechDetected);
        }

        private void Update()
        {
            if (IsConnected)
            {
                SendPositions();
                return;
            }

            if (connecting || Time.unscaledTime < nextAttempt || !PlayerProfile.IsSignedIn)
            {
                return;
            }

            string session = SessionName();
            if (session == null)
            {
                // Checked twice a second rather than searching every frame.
                nextAttempt = Time.unscaledTime + 0.5f;
                return;
            }

            _ = Connect(ChannelFor(session));
        }

        private async Task Connect(string channel)
        {
            connecting = true;
            try
            {
                await leaving;

                var voice = VivoxService.Instance;
                await voice.InitializeAsync();
                serviceReady = true;
                ApplyMutes();

                if (!voice.IsLoggedIn)
                {
                    await voice.LoginAsync(new LoginOptions { DisplayName = PlayerProfile.DisplayName });
                }
                loggedIn = true;
                accountId = voice.SignedInPlayerId ?? string.Empty;
                if (destroyed)
                {
                    return;
                }

                var hearing = new Channel3DProperties(audibleDistance, conversationalDistance,
                    audioFadeIntensity, audioFadeModel);
                await voice.JoinPositionalChannelAsync(channel, ChatCapability.AudioOnly, hearing);
                channelName = channel;
                if (destroyed)
                {
                    return;
                }

                Debug.Log($"[DradeNor] Voice joined '{channel}' as {accountId}.", this);
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"{nameof(VivoxProximityVoice)}: could not connect — {exception.Message}", this);
                nextAttempt = Time.unscaledTime + retryDelay;
            }
            finally
            {
                connecting = false;
                // Destroyed while connecting: undo whatever got done.
                if (destroyed)
                {
                    leaving = Disconnect();
                }
            }
        }

        /// <summary>Leaves the channel and logs out, whichever of them happened.</summary>
        private async Task Disconnect()
        {
            var voice = VivoxService.Instance;
            try
            {
                if (channelName != null)
                {
                    string channel = channelName;
                    channelName = null;
                    await voice.LeaveChannelAsync(channel);
                }

                if (loggedIn)
                {
                    loggedIn = false;
                    accountId = string.Empty;
                    await voice.LogoutAsync();
                }
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"{nameof(VivoxProximityVoice)}: could not leave voice — {exception.Message}");
            }
        }

        private void SendPositions()
        {
            PlayerSize local = PlayerSize.Local;
            if (local == null)
            {
                return;
            }

            // Without a camera the character hears from where it stands.
            Transform listener = Camera.main != null ? Camera.main.transform : local.transform;
            VivoxService.Instance.Set3DPosition(local.transform.position, listener.position,
                listener.forward, listener.rotation * Vector3.up, channelName);
        }

        /// <summary>Pushes the player's choices to the service once it can take them.</summary>
        private void ApplyMutes()
        {
            if (!serviceReady)
            {
                return;
            }

            var voice = VivoxService.Instance;
            if (selfMuted.HasValue && selfMuted.Value != voice.IsInputDeviceMuted)
            {
                if (selfMuted.Value) voice.MuteInputDevice();
                else voice.UnmuteInputDevice();
            }

            if (othersMuted.HasValue && othersMuted.Value != voice.IsOutputDeviceMuted)
            {
                if (othersMuted.Value) voice.MuteOutputDevice();
                else voice.UnmuteOutputDevice();
            }
        }

        /// <summary>The running Fusion session's name, or null while there is none yet.</summary>
        private static string SessionName()
        {
            var runner = FindAnyObjectByType<NetworkRunner>();
            if (runner == null || !runner.IsRunning || runner.SessionInfo == null)
            {
                return null;
            }

            return string.IsNullOrEmpty(runner.SessionInfo.Name) ? null : runner.SessionInfo.Name;
        }

        /// <summary>
        /// Vivox channel names take letters, digits and a few symbols, so anything else in the
        /// session name becomes '_'. "Drade Nor" becomes "Drade_Nor".
        /// </summary>
        private static string ChannelFor(string session)
        {
            var name = new StringBuilder(session.Length);
            foreach (char character in session)
            {
                bool allowed = (character < 128 && char.IsLetterOrDigit(character)) || "!()+-.=_~@".IndexOf(character) >= 0;
                name.Append(allowed ? character : '_');
            }
            return name.ToString();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }

            destroyed = true;
            // A connection still in progress cleans up after itself when it finishes.
            if (!connecting)
            {
                leaving = Disconnect();
            }
        }
    }
}
