using System.Collections.Generic;
using System.Threading.Tasks;
using DradeNor.Gameplay;
using UnityEngine;
using UnityEngine.SceneManagement;
using Fusion;

namespace DradeNor.Networking
{
    /// <summary>
    /// Connects to Photon Fusion and spawns network-owned player objects. Runs in every
    /// scene: it attaches to a runner the lobby already opened, or opens its own when
    /// playing a scene directly.
    ///
    /// Character size is per-scene (see PlayerSize.CombatEnabled) and is never saved, so a
    /// player who leaves the lobby small comes into the match the right size.
    /// </summary>
    public class GameLauncher : MonoBehaviour, INetworkRunnerCallbacks
    {
        [Header("Session")]
        [SerializeField] private GameMode gameMode = GameMode.AutoHostOrClient;
        [SerializeField] private string sessionName = "DradeNor";
        [Tooltip("Off: matchmaking puts you in any session with room, or opens a new one. " +
                 "On: everyone joins the one session named below — handy for testing with a friend.")]
        [SerializeField] private bool useFixedSession = false;
        [Tooltip("Which pool to match in. Later this can be 'duos', 'squads' and so on.")]
        [SerializeField] private string playlist = "solo";
        [SerializeField] private int maxPlayers = 20;
        [SerializeField] private bool startOnPlay = true;

        [Header("Spawning")]
        [Tooltip("Prefab asset with a NetworkObject component (drag from the Project window, not the scene).")]
        [SerializeField] private NetworkObject playerPrefab;
        [Tooltip("Optional spawn points. Falls back to a ring around the origin.")]
        [SerializeField] private Transform[] spawnPoints;
        [Tooltip("How high above the spawn point players drop in from. Use 0 in the lobby.")]
        [SerializeField] private float dropHeight = 240f;
        [Tooltip("How far apart players are scattered on the drop, so nobody lands on top of anybody else.")]
        [SerializeField] private float dropScatterRadius = 90f;
        [Tooltip("Keep player characters alive across the lobby → match scene change.")]
        [SerializeField] private bool persistPlayersAcrossScenes = true;

        [Header("Input")]
        [SerializeField] private PlayerInputProvider inputProvider;

        private NetworkRunner runner;
        private readonly Dictionary<PlayerRef, NetworkObject> spawnedPlayers = new Dictionary<PlayerRef, NetworkObject>();
        private bool placedPlayers;
        private bool standingDown;

        private async void Start()
        {
            // Characters are allowed to beat each other up in the match, but not in the lobby.
            // This runs before the awaited connect below, so it always beats player spawning.
            PlayerSize.CombatEnabled = Object.FindAnyObjectByType<LobbyController>() == null;

            var existing = FindAnyObjectByType<NetworkRunner>();
            if (existing != null && existing.IsRunning)
            {
                AttachToRunner(existing);
                return;
            }

            if (startOnPlay)
            {
                await StartGame();
            }
        }

        /// <summary>
        /// Adopts a runner that is already running, takes over its callbacks from any other
        /// launcher, and places the players once they are all there.
        /// </summary>
        private void AttachToRunner(NetworkRunner existing)
        {
            runner = existing;
            runner.ProvideInput = true;

            // A launcher survives scene change, so a fresh one leaving the lobby finds the
            // runner and one from the previous match still alive. Player spawning and prefab
            // placement belong to the one running now; a second instance doing either stacks
            // up a second character before the old ones are torn down.
            foreach (var other in FindObjectsByType<GameLauncher>())
            {
                if (other != this)
                {
                    other.StandDown();
                }
            }

            if (inputProvider == null)
            {
                inputProvider = FindAnyObjectByType<PlayerInputProvider>();
            }

            runner.AddCallbacks(inputProvider != null
                ? new INetworkRunnerCallbacks[] { this, inputProvider }
                : new INetworkRunnerCallbacks[] { this });

            StartCoroutine(PlacePlayersWhenReady());
        }

        /// <summary>
        /// Waits up to five seconds for every active player to have a character, then places
        /// them all for this scene, spawning any still without one, and hides the loading cover.
        /// Clients only hide the cover.
        /// </summary>
        private System.Collections.IEnumerator PlacePlayersWhenReady()
        {
            float started = Time.unscaledTime;
            bool waited = false;
            while (!waited)
            {
                waited = Time.unscaledTime - started >= 5f;
                if (runner == null || !runner.IsRunning)
                {
                    yield return null;
                    continue;
                }

                if (!runner.IsServer)
                {
                    break;
                }

                bool complete = true;
                foreach (var player in runner.ActivePlayers)
                {
                    if (runner.GetPlayerObject(player) == null && !spawnedPlayers.ContainsKey(player))
                    {
                        complete = false;
                    }
                }

                if (complete || waited)
                {
                    foreach (var player in runner.ActivePlayers)
                    {
                        OnPlayerJoined(runner, player);
                    }

                    break;
                }

                yield return null;
            }

            placedPlayers = true;
            DradeNor.UI.SceneLoader.HideOverlay();
        }

        /// <summary>
        /// Parks this instance without touching the runner: the next one to start or attach
        /// adopts it via INetworkRunnerCallbacks, which keeps running across scene loads.
        /// </summary>
        public void StandDown()
        {
            if (runner == null)
            {
                return;
            }

            runner.RemoveCallbacks(this);
            standingDown = true;
        }

        public async Task StartGame()
        {
            if (runner != null)
            {
                return;
            }

            runner = gameObject.AddComponent<NetworkRunner>();
            runner.ProvideInput = true;

            if (inputProvider == null)
            {
                inputProvider = FindAnyObjectByType<PlayerInputProvider>();
            }

            runner.AddCallbacks(inputProvider != null
                ? new INetworkRunnerCallbacks[] { this, inputProvider }
                : new INetworkRunnerCallbacks[] { this });

            var sceneManager = gameObject.GetComponent<NetworkSceneManagerDefault>()
                               ?? gameObject.AddComponent<NetworkSceneManagerDefault>();

            var scene = SceneRef.FromIndex(SceneManager.GetActiveScene().buildIndex);

            var args = new StartGameArgs
            {
                GameMode = gameMode,
                PlayerCount = maxPlayers,
                Scene = scene,
                SceneManager = sceneManager,
                MatchmakingMode = Photon.Realtime.MatchmakingMode.FillRoom,
                // Lets a client create the session if none exists yet, with the playlist
                // exposed as a session property for matchmaking.
                EnableClientSessionCreation = true,
                SessionProperties = new Dictionary<string, SessionProperty>
                {
                    ["playlist"] = playlist,
                },
            };

            if (useFixedSession)
            {
                args.SessionName = sessionName;
            }

            var result = await runner.StartGame(args);

            if (!result.Ok)
            {
                Debug.LogError($"Failed to start Fusion session: {result.ShutdownReason} — {result.ErrorMessage}", this);
                return;
            }

            Debug.Log($"[DradeNor] Session '{runner.SessionInfo.Name}' joined as " +
                      $"{(runner.IsServer ? "HOST" : "CLIENT")} in region " +
                      $"'{runner.SessionInfo.Region}', players {runner.SessionInfo.PlayerCount}/{runner.SessionInfo.MaxPlayers}.", this);
        }

        public void OnPlayerJoined(NetworkRunner networkRunner, PlayerRef player)
        {
            if (standingDown || !networkRunner.IsServer)
            {
                return;
            }

            if (playerPrefab == null)
            {
                Debug.LogError($"{nameof(GameLauncher)}: no player prefab assigned.", this);
                return;
            }

            // Inspector links into the open scene are not saved with the project.
            // Fusion would fail much later with "Instantiation of NetworkObject ... has failed."
            if (playerPrefab.gameObject.scene.IsValid())
            {
                Debug.LogError(
                    $"{nameof(GameLauncher)}: Player Prefab points at '{playerPrefab.name}' in the scene. " +
                    "Drag the prefab asset from the Project window instead, and delete the player from the scene.",
                    this);
                return;
            }

            GetSpawnPose(player, out Vector3 position, out Quaternion rotation);
            position = DropPosition(position, Mathf.Abs(player.AsIndex));

            // Reconnect / scene reload: reuse the object the runner already restored for this slot.
            var existing = networkRunner.GetPlayerObject(player);
            if (existing != null)
            {
                if (existing.TryGetComponent<NetworkCharacterController>(out var controller))
                {
                    controller.Teleport(position, rotation);
                }
                else
                {
                    existing.transform.SetPositionAndRotation(position, rotation);
                }

                // Back to full size and strength — a slot can be reused by someone fresh.
                // Only where combat is enabled.
                if (PlayerSize.CombatEnabled && existing.TryGetComponent<PlayerSize>(out var size))
                {
                    size.ResetForMatch();
                }

                spawnedPlayers[player] = existing;
                return;
            }

            Debug.Log($"[DradeNor] Spawning character for {player} at {position}.", this);
            var networkPlayerObject = networkRunner.Spawn(playerPrefab, position, rotation, player);
            spawnedPlayers[player] = networkPlayerObject;
            networkRunner.SetPlayerObject(player, networkPlayerObject);

            if (persistPlayersAcrossScenes && networkPlayerObject != null)
            {
                DontDestroyOnLoad(networkPlayerObject.gameObject);
            }
        }

        /// <summary>
        /// Lifts a spawn point up for the drop and scatters players around it, or around the
        /// storm's centre when there is one, preferring spots above dry land.
        /// </summary>
        private Vector3 DropPosition(Vector3 position, int index)
        {
            if (dropHeight <= 0f)
            {
                return position;
            }

            var target = position;
            var scatter = dropScatterRadius;

            var storm = FindAnyObjectByType<FireStorm>();
            if (storm != null)
            {
                // Drop over the storm's centre, spread across most of its starting ring.
                target = storm.transform.position;
                scatter = storm.StartRadius * 0.85f;
            }

            target += Vector3.up * dropHeight;

            if (scatter <= 0f)
            {
                return target;
            }

            // Golden-angle spiral: every index gets its own direction, and the distance is
            // spread so the drop area fills evenly.
            float angle = index * 2.399963f;
            float distance = Mathf.Sqrt((index + Random.value) / 20f % 1f);
            for (int attempt = 0; attempt < 6; attempt++)
            {
                var candidate = target + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * (scatter * distance);
                if (IsDryLand(candidate))
                {
                    return candidate;
                }

                // Over water: pull in towards the centre and try again.
                distance *= 0.7f;
            }

            return target;
        }

        /// <summary>True when there is ground under the point that lies above the water line.
        /// No ground at all is not land; with no water in the scene, any ground is.</summary>
        private static bool IsDryLand(Vector3 dropPoint)
        {
            if (!Physics.Raycast(dropPoint + Vector3.up * 50f, Vector3.down, out RaycastHit hit, 1000f, -1, QueryTriggerInteraction.Ignore))
            {
                return false;
            }

            var water = FindAnyObjectByType<WaterHazard>();
            if (water == null)
            {
                return true;
            }

            return hit.point.y > water.SurfaceY + 1f;
        }

        public bool CanSpawn => !standingDown && runner != null && runner.IsServer &&
                                playerPrefab != null && !playerPrefab.gameObject.scene.IsValid();

        /// <summary>Drops in one bot the same way a player joins — same prefab, same spawn
        /// pose and the same scatter, so a bot is not a different class of object. No input
        /// authority, so the host drives it: see <see cref="BotDirector"/>.</summary>
        public NetworkObject SpawnBot(int index)
        {
            if (!CanSpawn)
            {
                return null;
            }

            GetSpawnPose(index, out Vector3 position, out Quaternion rotation);
            position = DropPosition(position, index);

            return runner.Spawn(playerPrefab, position, rotation, PlayerRef.None);
        }

        public void OnPlayerLeft(NetworkRunner networkRunner, PlayerRef player)
        {
            if (!networkRunner.IsServer)
            {
                return;
            }

            if (spawnedPlayers.Remove(player, out var networkPlayerObject) && networkPlayerObject != null)
            {
                networkRunner.Despawn(networkPlayerObject);
            }
        }

        private void GetSpawnPose(PlayerRef player, out Vector3 position, out Quaternion rotation)
        {
            GetSpawnPose(Mathf.Abs(player.AsIndex), out position, out rotation);
        }

        private void GetSpawnPose(int index, out Vector3 position, out Quaternion rotation)
        {
            // Assigned spawn points come first; otherwise the scene's SpawnPoint components
            // decide, falling back to a ring around the origin.
            if (spawnPoints != null && spawnPoints.Length > 0)
            {
                var sp = spawnPoints[index % spawnPoints.Length];
                if (sp != null)
                {
                    position = sp.position;
                    rotation = sp.rotation;
                    return;
                }
            }

            if (SpawnPoint.All.Count == 0)
            {
                Debug.LogWarning($"{nameof(GameLauncher)}: no spawn points found, spawning around the world origin. Add a {nameof(SpawnPoint)} to the scene.", this);
            }

            SpawnPoint.GetSpawnPose(index, out position, out rotation);
        }

        // ---- INetworkRunnerCallbacks (only what we need) ----

        public void OnInput(NetworkRunner networkRunner, NetworkInput input) { }
        public void OnInputMissing(NetworkRunner networkRunner, PlayerRef player, NetworkInput input) { }
        public void OnShutdown(NetworkRunner networkRunner, ShutdownReason shutdownReason) { }
        public void OnConnectedToServer(NetworkRunner networkRunner) { }
        public void OnDisconnectedFromServer(NetworkRunner networkRunner, Fusion.Sockets.NetDisconnectReason reason) { }
        public void OnConnectRequest(NetworkRunner networkRunner, NetworkRunnerCallbackArgs.ConnectRequest request, byte[] token) { }
        public void OnConnectFailed(NetworkRunner networkRunner, Fusion.Sockets.NetAddress remoteAddress, Fusion.Sockets.NetConnectFailedReason reason) { }
        public void OnUserSimulationMessage(NetworkRunner networkRunner, SimulationMessagePtr message) { }
        public void OnSessionListUpdated(NetworkRunner networkRunner, System.Collections.Generic.List<SessionInfo> sessionList) { }
        public void OnCustomAuthenticationResponse(NetworkRunner networkRunner, Dictionary<string, object> data) { }
        public void OnHostMigration(NetworkRunner networkRunner, HostMigrationToken hostMigrationToken) { }

        public void OnSceneLoadDone(NetworkRunner networkRunner) { if (!standingDown && !placedPlayers && isActiveAndEnabled) { StartCoroutine(PlacePlayersWhenReady()); } }
        public void OnSceneLoadStart(NetworkRunner networkRunner) { }
        public void OnObjectExitAOI(NetworkRunner networkRunner, NetworkObject obj, PlayerRef player) { }
        public void OnObjectEnterAOI(NetworkRunner networkRunner, NetworkObject obj, PlayerRef player) { }
        public void OnReliableDataReceived(NetworkRunner networkRunner, PlayerRef player, Fusion.Sockets.ReliableKey key, System.ReadOnlySpan<byte> data) { }
        public void OnReliableDataProgress(NetworkRunner networkRunner, PlayerRef player, Fusion.Sockets.ReliableKey key, float progress) { }
    }
}
