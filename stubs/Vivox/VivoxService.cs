// Stand-in for Unity Vivox's VivoxService: the voice server cannot be had here, so the only participant is this player.
#pragma warning disable CS1998 // async without await: the stand-in answers at once, and failures become faulted tasks as the real service's do
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Unity.Services.Authentication;
using Unity.Services.Core;
using UnityEngine;

namespace Unity.Services.Vivox
{
    public static class VivoxService
    {
        public static IVivoxService Instance { get; private set; } = new LocalVivox();

        [ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () =>
            {
                Instance = new LocalVivox();
                StandInMicrophone.Level = 0f;
            };
        }
    }

    public interface IVivoxService
    {
        bool IsLoggedIn { get; }
        string SignedInPlayerId { get; }
        ReadOnlyDictionary<string, ReadOnlyCollection<VivoxParticipant>> ActiveChannels { get; }
        bool IsInputDeviceMuted { get; }
        bool IsOutputDeviceMuted { get; }
        Task InitializeAsync();
        Task LoginAsync(LoginOptions options = null);
        Task LogoutAsync();
        Task JoinPositionalChannelAsync(string channelName, ChatCapability chatCapability, Channel3DProperties positionalChannelProperties);
        Task LeaveChannelAsync(string channelName);
        void Set3DPosition(Vector3 speakerPos, Vector3 listenerPos, Vector3 listenerAtOrient, Vector3 listenerUpOrient,
            string channelName, bool allowPanning = true);
        void MuteInputDevice();
        void UnmuteInputDevice();
        void MuteOutputDevice();
        void UnmuteOutputDevice();
    }

    // The stand-in microphone: the example's `speak on|off` sets its level (0 or 1).
    public static class StandInMicrophone
    {
        public static float Level { get; set; }
    }

    public class LoginOptions
    {
        public string DisplayName { get; set; }
    }

    public enum ChatCapability
    {
        TextAndAudio,
        TextOnly,
        AudioOnly
    }

    public enum AudioFadeModel
    {
        None,
        InverseByDistance,
        LinearByDistance,
        ExponentialByDistance
    }

    public class Channel3DProperties
    {
        internal readonly int AudibleDistance;
        internal readonly int ConversationalDistance;

        /// <summary>
        /// Only the two distances are kept. The fade intensity and fade model arguments are
        /// dropped, whereas the real Vivox uses them to shape how voices fade with distance.
        /// </summary>
        public Channel3DProperties(int audibleDistance = 32, int conversationalDistance = 1,
            float audioFadeIntensityByDistanceAudio = 1.0f, AudioFadeModel audioFadeModel = AudioFadeModel.InverseByDistance)
        {
            AudibleDistance = audibleDistance;
            ConversationalDistance = conversationalDistance;
        }
    }

    public class VivoxParticipant
    {
        readonly LocalVivox service;
        readonly bool hearsAudio;

        internal VivoxParticipant(LocalVivox service, string playerId, bool hearsAudio)
        {
            this.service = service;
            this.hearsAudio = hearsAudio;
            PlayerId = playerId;
        }

        public string PlayerId { get; }
        /// <summary>
        /// The real Vivox sets this from detected voice activity. Here it is true only when the
        /// join allowed audio, the input device is unmuted and StandInMicrophone.Level is above
        /// zero. For example, after an AudioOnly join and `speak on` it is true, and
        /// MuteInputDevice turns it false.
        /// </summary>
        public bool SpeechDetected => hearsAudio && !service.IsInputDeviceMuted && StandInMicrophone.Level > 0f;
    }

    internal sealed class LocalVivox : IVivoxService
    {
        readonly Dictionary<string, ReadOnlyCollection<VivoxParticipant>> channels =
            new Dictionary<string, ReadOnlyCollection<VivoxParticipant>>();
        bool initialized;

        public bool IsLoggedIn => SignedInPlayerId != null;
        public string SignedInPlayerId { get; private set; }
        public ReadOnlyDictionary<string, ReadOnlyCollection<VivoxParticipant>> ActiveChannels =>
            new ReadOnlyDictionary<string, ReadOnlyCollection<VivoxParticipant>>(channels);
        public bool IsInputDeviceMuted { get; private set; }
        public bool IsOutputDeviceMuted { get; private set; }

        public async Task InitializeAsync()
        {
            if (UnityServices.State != ServicesInitializationState.Initialized)
                throw new InvalidOperationException("Vivox needs Unity Services initialized first.");
            initialized = true;
        }

        public async Task LoginAsync(LoginOptions options = null)
        {
            if (!initialized)
                throw new InvalidOperationException("Vivox is not initialized.");
            if (IsLoggedIn)
                throw new InvalidOperationException("Vivox is already logged in.");
            // The account is the signed-in Authentication player.
            if (!AuthenticationService.Instance.IsSignedIn)
                throw new InvalidOperationException("Vivox login needs a signed-in Authentication player.");
            SignedInPlayerId = AuthenticationService.Instance.PlayerId;
        }

        public async Task LogoutAsync()
        {
            channels.Clear();
            SignedInPlayerId = null;
        }

        public async Task JoinPositionalChannelAsync(string channelName, ChatCapability chatCapability,
            Channel3DProperties positionalChannelProperties)
        {
            if (!IsLoggedIn)
                throw new InvalidOperationException("Vivox is not logged in.");
            if (string.IsNullOrEmpty(channelName))
                throw new ArgumentException("A channel needs a name.", nameof(channelName));
            if (positionalChannelProperties == null
                || positionalChannelProperties.ConversationalDistance < 0
                || positionalChannelProperties.AudibleDistance <= positionalChannelProperties.ConversationalDistance)
                throw new ArgumentException("The audible distance must be greater than the conversational distance.");
            if (channels.ContainsKey(channelName))
                throw new InvalidOperationException($"Already in channel '{channelName}'.");

            // The list always holds just this player, while a real channel lists everyone in it. A
            // TextOnly join gives a participant whose SpeechDetected stays false.
            var self = new VivoxParticipant(this, SignedInPlayerId, chatCapability != ChatCapability.TextOnly);
            channels[channelName] = new ReadOnlyCollection<VivoxParticipant>(new List<VivoxParticipant> { self });
        }

        public async Task LeaveChannelAsync(string channelName)
        {
            channels.Remove(channelName);
        }

        public void Set3DPosition(Vector3 speakerPos, Vector3 listenerPos, Vector3 listenerAtOrient, Vector3 listenerUpOrient,
            string channelName, bool allowPanning = true)
        {
            // No one else is in the channel, so there is nobody whose hearing the positions change.
            if (!channels.ContainsKey(channelName))
                throw new InvalidOperationException($"Not in channel '{channelName}'.");
        }

        public void MuteInputDevice() => IsInputDeviceMuted = true;
        public void UnmuteInputDevice() => IsInputDeviceMuted = false;
        public void MuteOutputDevice() => IsOutputDeviceMuted = true;
        public void UnmuteOutputDevice() => IsOutputDeviceMuted = false;
    }
}
