using System;
using System.Linq;
using DradeNor.Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;
using Fusion;

namespace DradeNor.Networking
{
    /// <summary>
    /// The lobby you walk around and fight in while you wait. Deliberately thin:
    ///
    ///   * it does NOT create the runner, authenticate or matchmake — GameLauncher does that,
    ///     and in the lobby it attaches to the runner that already exists rather than
    ///     starting a second game
    ///   * it reports the headcount and decides when combat starts; it never positions
    ///     anyone and never flips a character's mode. How big you are is per-scene
    ///     (<see cref="PlayerSize.CombatEnabled"/>), set by GameLauncher at load
    ///   * it does not track the player's transform by touching PlayerController
    /// </summary>
    public class LobbyController : MonoBehaviour,
        INetworkRunnerCallbacks
    {
        public static event Action<int, int> PopulationChanged; // players, max
        public static event Action<float> CountdownChanged;     // seconds left, or < 0 if not counting
        public static event Action<string> StatusChanged;       // human-readable connection state

        [Header("Session")]
        [Tooltip("Lobby capacity shown on screen. GameLauncher owns the real connection.")]
        [SerializeField] private int maxPlayers = 20;
        [Tooltip("Give up on the loading cover after this long and show the lobby, so a " +
                 "connection problem is visible instead of hidden.")]
        [SerializeField] private float overlayTimeout = 12f;

        [Header("Starting")]
        [Tooltip("Players needed before the countdown begins.")]
        [SerializeField] private int minPlayers = 4;
        [Tooltip("Countdown once enough players are here.")]
        [SerializeField] private float countdownSeconds = 15f;
        [Tooltip("Start anyway after this long, however few players there are. 0 waits forever.")]
        [SerializeField] private float forceStartSeconds = 60f;
        [SerializeField] private string gameScene = "GameScene";

        private NetworkRunner runner;
        private bool spawnedIn;
        private float waited;
        private bool starting;
        private float countdown = -1f;
        private int reportedPopulation = -1;

        public int PlayerCount => runner != null && runner.IsRunning ? runner.ActivePlayers.Count() : 0;
        public int Capacity => maxPlayers;

        /// <summary>Headcount as the lobby shows it: the larger of the connected players and
        /// the live characters, so bots count towards starting the match.</summary>
        public int Population => Mathf.Max(PlayerCount, PlayerSize.LiveCount);

        private void Start()
        {
            StatusChanged?.Invoke("CONNECTING…");
            DradeNor.UI.SceneLoader.ShowOverlay("ENTERING LOBBY");
        }

        // The runner outlives the lobby scene; a destroyed lobby hears none of its callbacks.
        private void OnDestroy()
        {
            if (runner != null) runner.RemoveCallbacks(this);
        }

        private bool TryAttach()
        {
            if (runner != null)
            {
                return runner.IsRunning;
            }

            var found = FindAnyObjectByType<NetworkRunner>();
            if (found == null || !found.IsRunning)
            {
                return false;
            }

            runner = found;
            runner.AddCallbacks(this);
            StatusChanged?.Invoke("WAITING FOR PLAYERS");
            ReportPopulation();
            return true;
        }

        private void Update()
        {
            if (!TryAttach() || starting)
            {
                return;
            }

            // The loading cover stays up until the local character exists, or until the
            // timeout runs out so a connection problem becomes visible.
            if (!spawnedIn)
            {
                bool playerReady = PlayerSize.Local != null;
                bool outOfTime = Time.timeSinceLevelLoad > overlayTimeout;

                if (playerReady || outOfTime)
                {
                    spawnedIn = true;
                    DradeNor.UI.SceneLoader.HideOverlay();

                    if (!playerReady)
                    {
                        Debug.LogWarning(
                            $"{nameof(LobbyController)}: no character after {overlayTimeout:0}s. " +
                            $"Connected: {runner != null && runner.IsRunning}, " +
                            $"server: {runner != null && runner.IsServer}, " +
                            $"players: {PlayerCount}. Check the Network object's Player Prefab.",
                            this);
                    }
                }
            }

            waited += Time.deltaTime;
            bool enough = Population >= minPlayers;

            if (Population != reportedPopulation)
            {
                ReportPopulation();
            }

            bool force = forceStartSeconds > 0f && waited >= forceStartSeconds;

            if (!enough && !force)
            {
                if (countdown >= 0f)
                {
                    countdown = -1f;
                    CountdownChanged?.Invoke(-1f);
                    StatusChanged?.Invoke("WAITING FOR PLAYERS");
                }

                return;
            }

            if (countdown < 0f)
            {
                countdown = countdownSeconds;
                StatusChanged?.Invoke("MATCH STARTING");
            }

            countdown -= Time.deltaTime;
            CountdownChanged?.Invoke(Mathf.Max(0f, countdown));

            if (countdown > 0f)
            {
                return;
            }

            starting = true;
            DradeNor.UI.SceneLoader.ShowOverlay("DROPPING IN");

            // Only the host moves the scene.
            if (!runner.IsServer)
            {
                return;
            }

            // Once fighting starts, latecomers must never land in combat with nobody to fight:
            // the session stops admitting new players, and takes the room off matchmaking so
            // fresh lobbies can form beside it.
            CloseSessionToNewcomers();

            // Bots live on the host only — they are simulation objects with no input
            // authority, so they are cleared here before the match loads.
            var bots = FindAnyObjectByType<BotDirector>();
            if (bots != null)
            {
                bots.DespawnAll();
            }

            runner.LoadScene(gameScene);
        }

        /// <summary>
        /// Closed and hidden, not disconnected. Everyone in the lobby is about to be dropped
        /// into GameScene together and ride the session through, so closing it keeps late
        /// joiners out for the whole match.
        /// </summary>
        private void CloseSessionToNewcomers()
        {
            if (runner.SessionInfo == null)
            {
                return;
            }

            runner.SessionInfo.IsOpen = false;
            runner.SessionInfo.IsVisible = false;

            Debug.Log($"[DradeNor] Session '{runner.SessionInfo.Name}' closed — match starting.", this);
        }

        private void ReportPopulation()
        {
            reportedPopulation = Population;
            PopulationChanged?.Invoke(reportedPopulation, maxPlayers);
        }

        public void OnPlayerJoined(NetworkRunner networkRunner, PlayerRef player) => ReportPopulation();
        public void OnPlayerLeft(NetworkRunner networkRunner, PlayerRef player) => ReportPopulation();
        public void OnShutdown(NetworkRunner networkRunner, ShutdownReason shutdownReason)
            => StatusChanged?.Invoke("DISCONNECTED");

        // Remaining callbacks, mostly unused by this component.

        public void OnInput(NetworkRunner networkRunner, NetworkInput input) { }
        public void OnInputMissing(NetworkRunner networkRunner, PlayerRef player, NetworkInput input) { }
        public void OnConnectedToServer(NetworkRunner networkRunner) { }
        public void OnDisconnectedFromServer(NetworkRunner networkRunner, Fusion.Sockets.NetDisconnectReason reason) { }
        public void OnConnectRequest(NetworkRunner networkRunner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }
        public void OnConnectFailed(NetworkRunner networkRunner, Fusion.Sockets.NetAddress remoteAddress, Fusion.Sockets.NetConnectFailedReason reason) { }
        public void OnUserSimulationMessage(NetworkRunner networkRunner, SimulationMessagePtr message) { }
        public void OnSessionListUpdated(NetworkRunner networkRunner, System.Collections.Generic.List<SessionInfo> sessionList) { }
        public void OnCustomAuthenticationResponse(NetworkRunner networkRunner, System.Collections.Generic.Dictionary<string, object> data) { }
        public void OnHostMigration(NetworkRunner networkRunner, HostMigrationToken hostMigrationToken) { }
        public void OnSceneLoadStart(NetworkRunner networkRunner) => DradeNor.UI.SceneLoader.ShowOverlay("DROPPING IN");
        public void OnSceneLoadDone(NetworkRunner networkRunner) { }
        public void OnObjectExitAOI(NetworkRunner networkRunner, NetworkObject obj, PlayerRef player) { }
        public void OnObjectEnterAOI(NetworkRunner networkRunner, NetworkObject obj, PlayerRef player) { }
        public void OnReliableDataReceived(NetworkRunner networkRunner, PlayerRef player, Fusion.Sockets.ReliableKey key, System.ReadOnlySpan<byte> data) { }
        public void OnReliableDataProgress(NetworkRunner networkRunner, PlayerRef player, Fusion.Sockets.ReliableKey key, float progress) { }
    }
}
