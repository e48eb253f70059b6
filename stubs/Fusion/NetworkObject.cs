// Stand-in for Photon Fusion's NetworkObject: the identity of a spawned object on the in-process host.
using UnityEngine;

namespace Fusion
{
    public class NetworkObject : MonoBehaviour
    {
        private static readonly NetworkBehaviour[] NoBehaviours = new NetworkBehaviour[0];

        public NetworkRunner Runner { get; private set; }
        public bool IsValid { get; private set; }
        public PlayerRef InputAuthority { get; private set; }
        /// <summary>
        /// The runner always counts as server, so every valid object has state authority here; in
        /// Fusion's shared mode that authority belongs to one player instead.
        /// </summary>
        public bool HasStateAuthority => IsValid && Runner.IsServer;
        public bool HasInputAuthority => IsValid && InputAuthority.IsRealPlayer && InputAuthority == Runner.LocalPlayer;

        internal bool WasSpawned { get; private set; }
        internal NetworkBehaviour[] Behaviours { get; private set; } = NoBehaviours;

        internal void Attach(NetworkRunner runner, PlayerRef inputAuthority)
        {
            Runner = runner;
            InputAuthority = inputAuthority;
            IsValid = true;
            WasSpawned = true;
            Behaviours = GetComponentsInChildren<NetworkBehaviour>(true);
            foreach (var behaviour in Behaviours)
            {
                behaviour.Object = this;
            }
        }

        internal void RemoveBehaviour(NetworkBehaviour behaviour)
        {
            // A whole object going away is despawned with all its behaviours (OnDestroy below).
            if (this == null || gameObject == null) return;
            Behaviours = System.Array.FindAll(Behaviours, b => !ReferenceEquals(b, behaviour));
        }

        internal void Detach()
        {
            IsValid = false;
            Runner = null;
        }

        private void OnDestroy()
        {
            if (IsValid && Runner != null) Runner.ObjectDestroyed(this);
        }
    }
}
