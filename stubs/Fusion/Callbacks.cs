// Stand-in for Photon Fusion's INetworkRunnerCallbacks and the connection types it names (Fusion.Sockets, Photon.Realtime).
using System;
using System.Collections.Generic;
using Fusion.Sockets;

namespace Fusion
{
    public interface INetworkRunnerCallbacks
    {
        void OnPlayerJoined(NetworkRunner runner, PlayerRef player);
        void OnPlayerLeft(NetworkRunner runner, PlayerRef player);
        void OnInput(NetworkRunner runner, NetworkInput input);
        void OnInputMissing(NetworkRunner runner, PlayerRef player, NetworkInput input);
        void OnShutdown(NetworkRunner runner, ShutdownReason shutdownReason);
        void OnConnectedToServer(NetworkRunner runner);
        void OnDisconnectedFromServer(NetworkRunner runner, NetDisconnectReason reason);
        void OnConnectRequest(NetworkRunner runner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token);
        void OnConnectFailed(NetworkRunner runner, NetAddress remoteAddress, NetConnectFailedReason reason);
        void OnUserSimulationMessage(NetworkRunner runner, SimulationMessagePtr message);
        void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList);
        void OnCustomAuthenticationResponse(NetworkRunner runner, Dictionary<string, object> data);
        void OnHostMigration(NetworkRunner runner, HostMigrationToken hostMigrationToken);
        void OnSceneLoadDone(NetworkRunner runner);
        void OnSceneLoadStart(NetworkRunner runner);
        void OnObjectExitAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player);
        void OnObjectEnterAOI(NetworkRunner runner, NetworkObject obj, PlayerRef player);
        void OnReliableDataReceived(NetworkRunner runner, PlayerRef player, ReliableKey key, ReadOnlySpan<byte> data);
        void OnReliableDataProgress(NetworkRunner runner, PlayerRef player, ReliableKey key, float progress);
    }

    public static class NetworkRunnerCallbackArgs
    {
        /// <summary>
        /// Empty in this stub, so a request carries no remote address and cannot be accepted or
        /// refused, unlike Fusion's.
        /// </summary>
        public sealed class ConnectRequest
        {
        }
    }

    public struct SimulationMessagePtr
    {
    }

    public sealed class HostMigrationToken
    {
    }
}

namespace Fusion.Sockets
{
    public struct NetAddress
    {
    }

    public struct ReliableKey
    {
    }

    /// <summary>
    /// Only Unknown is declared here, while Fusion's enum names further disconnect reasons.
    /// </summary>
    public enum NetDisconnectReason
    {
        Unknown,
    }

    public enum NetConnectFailedReason
    {
        Timeout = 1,
        ServerFull = 2,
        ServerRefused = 3,
    }
}

namespace Photon.Realtime
{
    public enum MatchmakingMode
    {
        FillRoom = 0,
        SerialMatching = 1,
        RandomMatching = 2,
    }
}
