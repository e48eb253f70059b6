using Fusion;
using UnityEngine;

namespace DradeNor.Networking
{
    /// <summary>
    /// Tells everyone else which Vivox account this player is signed into.
    /// </summary>
    public class PlayerVoiceIdentity : NetworkBehaviour
    {
        [Networked] public NetworkString<_32> VoiceId { get; private set; }
        [Networked] public NetworkString<_32> DisplayName { get; set; }

        private float nextCheck;

        public override void Spawned()
        {
            if (!HasInputAuthority) return;
            Announce();
        }

        public override void Render()
        {
            // Vivox only signs in once authentication has finished, so retry until it has.
            if (!HasInputAuthority || Time.time < nextCheck) return;
            nextCheck = Time.time + 2f;
            Announce();
        }

        private void Announce()
        {
            string id = VivoxProximityVoice.LocalPlayerId;
            if (string.IsNullOrEmpty(id)) return;
            if (VoiceId.ToString() == id) return;

            RpcSetIdentity(id, VivoxProximityVoice.LocalDisplayName);
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority)]
        private void RpcSetIdentity(NetworkString<_32> voiceId, NetworkString<_32> displayName)
        {
            VoiceId = voiceId;
            DisplayName = displayName;
        }
    }
}
