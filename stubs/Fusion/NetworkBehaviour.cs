// Stand-in for Photon Fusion's NetworkBehaviour and its attributes ([Networked] is a plain property here; an [Rpc] runs at once).
using System;
using UnityEngine;

namespace Fusion
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject Object { get; internal set; }
        public NetworkRunner Runner => Object != null ? Object.Runner : null;
        public bool HasStateAuthority => Object != null && Object.HasStateAuthority;
        public bool HasInputAuthority => Object != null && Object.HasInputAuthority;

        public virtual void Spawned() { }
        public virtual void Despawned(NetworkRunner runner, bool hasState) { }
        public virtual void FixedUpdateNetwork() { }
        public virtual void Render() { }

        /// <summary>
        /// Only the input authority gets input here, read from its own local input, while Fusion
        /// also gives the state authority each player's sent input.
        /// </summary>
        public bool GetInput<T>(out T input) where T : struct, INetworkInput
        {
            if (HasInputAuthority) return Runner.TryGetLocalInput(out input);
            input = default;
            return false;
        }
    }

    // Fusion's hook for a NetworkBehaviour's own OnDestroy: the behaviour leaves its object's simulation.
    public static class NetworkBehaviourUtils
    {
        public static void InternalOnDestroy(NetworkBehaviour behaviour)
        {
            if (behaviour is not null && behaviour.Object is not null) behaviour.Object.RemoveBehaviour(behaviour);
        }
    }

    public interface INetworkInput
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NetworkedAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are ignored in this stub, while in Fusion they decide who may call the
        /// RPC and where it runs.
        /// </summary>
        public RpcAttribute(RpcSources sources, RpcTargets targets)
        {
        }
    }

    [Flags]
    public enum RpcSources
    {
        StateAuthority = 1,
        InputAuthority = 2,
        Proxies = 4,
        All = StateAuthority | InputAuthority | Proxies,
    }

    [Flags]
    public enum RpcTargets
    {
        StateAuthority = 1,
        InputAuthority = 2,
        Proxies = 4,
        All = StateAuthority | InputAuthority | Proxies,
    }

    // What OnInput fills in: one slot per tick, shared by every callback's copy.
    public struct NetworkInput
    {
        private readonly Slot slot;

        internal NetworkInput(Slot slot)
        {
            this.slot = slot;
        }

        public bool Set<T>(T input) where T : struct, INetworkInput
        {
            if (slot == null) return false;
            slot.Value = input;
            return true;
        }

        internal sealed class Slot
        {
            public object Value;
        }
    }
}
