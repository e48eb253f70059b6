// Stand-in for Photon Fusion's NetworkRunner: an in-process host with one local player, no other peer and no cloud.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Fusion
{
    public class NetworkRunner : MonoBehaviour
    {
        public delegate void OnBeforeSpawned(NetworkRunner runner, NetworkObject obj);

        private const string KeptSceneName = "DontDestroyOnLoad";
        private const int DefaultPlayerCount = 10;

        private static readonly List<NetworkRunner> running = new List<NetworkRunner>();

        private readonly List<INetworkRunnerCallbacks> callbacks = new List<INetworkRunnerCallbacks>();
        private readonly List<NetworkObject> spawned = new List<NetworkObject>();
        private readonly Dictionary<PlayerRef, NetworkObject> playerObjects = new Dictionary<PlayerRef, NetworkObject>();
        private NetworkSceneManagerDefault sceneManager;
        private object localInput;
        private bool loadingScene;
        private bool shuttingDown;

        public bool ProvideInput { get; set; }
        public bool IsRunning { get; private set; }
        /// <summary>
        /// True whenever running, whatever the GameMode; in Fusion a runner started as a client
        /// reports false here.
        /// </summary>
        public bool IsServer => IsRunning;
        public PlayerRef LocalPlayer { get; private set; }
        public IEnumerable<PlayerRef> ActivePlayers => IsRunning ? new[] { LocalPlayer } : Array.Empty<PlayerRef>();
        public SessionInfo SessionInfo { get; private set; }
        public HitboxManager LagCompensation { get; private set; }
        /// <summary>
        /// Fixed at 60 in this stub, whereas Fusion takes the tick rate from the project's network
        /// config.
        /// </summary>
        public int TickRate => 60;
        public float DeltaTime => 1f / TickRate;
        public float SimulationTime => CurrentTick * DeltaTime;
        /// <summary>
        /// Always true because this stub never resimulates; a Fusion client sets this to false
        /// while it rolls back and resimulates ticks.
        /// </summary>
        public bool IsForward => true;

        internal int CurrentTick { get; private set; }
        internal IReadOnlyList<NetworkObject> SpawnedObjects => spawned;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () =>
            {
                foreach (var runner in running.ToArray())
                {
                    runner.Abandon();
                }
                running.Clear();
            };
            EngineLoop.NetworkTick += () =>
            {
                foreach (var runner in running.ToArray())
                {
                    if (runner.IsRunning) runner.Tick();
                }
            };
            EngineLoop.Render += () =>
            {
                foreach (var runner in running.ToArray())
                {
                    if (runner.IsRunning) runner.RenderAll();
                }
            };
        }

        public Task<StartGameResult> StartGame(StartGameArgs args)
        {
            if (IsRunning)
            {
                return Task.FromResult(new StartGameResult(false, ShutdownReason.AlreadyRunning, "This runner is already running."));
            }

            if (args == null)
            {
                return Task.FromResult(new StartGameResult(false, ShutdownReason.InvalidArguments, "No StartGameArgs given."));
            }

            // Whatever the mode asks for, there is no one else to find: this process hosts.
            IsRunning = true;
            CurrentTick = 1;
            LocalPlayer = PlayerRef.FromIndex(0);
            // The session is made up locally, with region "local" and one player, where Fusion
            // fills these from the Photon Cloud session.
            SessionInfo = new SessionInfo
            {
                Name = string.IsNullOrEmpty(args.SessionName) ? Guid.NewGuid().ToString() : args.SessionName,
                Region = "local",
                MaxPlayers = Math.Max(1, args.PlayerCount ?? DefaultPlayerCount),
                PlayerCount = 1,
                IsOpen = true,
                IsVisible = true,
            };
            LagCompensation = new HitboxManager(this);
            sceneManager = args.SceneManager != null ? args.SceneManager
                : GetComponent<NetworkSceneManagerDefault>() ?? gameObject.AddComponent<NetworkSceneManagerDefault>();

            DontDestroyOnLoad(gameObject);
            running.Add(this);
            SceneManager.sceneLoaded += OnEngineSceneLoaded;

            // The scene already loaded is the session's scene: its network objects join now.
            foreach (var callback in Callbacks()) Guard(() => callback.OnSceneLoadStart(this));
            SpawnSceneObjects();
            foreach (var callback in Callbacks()) Guard(() => callback.OnSceneLoadDone(this));

            foreach (var callback in Callbacks())
            {
                if (!IsRunning) break;
                Guard(() => callback.OnPlayerJoined(this, LocalPlayer));
            }

            // The task is already complete when returned and no connection is made; Fusion's task
            // completes only after connecting.
            return Task.FromResult(new StartGameResult(true, ShutdownReason.Ok, null));
        }

        public Task Shutdown(bool destroyGameObject = true, ShutdownReason shutdownReason = ShutdownReason.Ok, bool forceShutdownProcedure = false)
        {
            if (IsRunning)
            {
                ShutdownCore(shutdownReason);
            }

            if (destroyGameObject && this != null)
            {
                Destroy(gameObject);
            }

            // Already complete, unlike Fusion, whose shutdown finishes asynchronously.
            return Task.CompletedTask;
        }

        public void AddCallbacks(params INetworkRunnerCallbacks[] objects)
        {
            foreach (var callback in objects)
            {
                if (callback != null && !callbacks.Contains(callback)) callbacks.Add(callback);
            }
        }

        public void RemoveCallbacks(params INetworkRunnerCallbacks[] objects)
        {
            foreach (var callback in objects)
            {
                callbacks.Remove(callback);
            }
        }

        public NetworkObject GetPlayerObject(PlayerRef player)
        {
            return playerObjects.TryGetValue(player, out var obj) && obj != null && obj.IsValid ? obj : null;
        }

        public void SetPlayerObject(PlayerRef player, NetworkObject obj)
        {
            if (obj == null) playerObjects.Remove(player);
            else playerObjects[player] = obj;
        }

        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null,
            PlayerRef? inputAuthority = null, OnBeforeSpawned onBeforeSpawned = null)
        {
            if (!IsRunning || shuttingDown) throw new InvalidOperationException("Spawn needs a running NetworkRunner.");
            if (prefab == null) throw new ArgumentNullException(nameof(prefab));

            var instance = Instantiate(prefab,
                position ?? prefab.transform.position,
                rotation ?? prefab.transform.rotation);
            Attach(instance, inputAuthority ?? PlayerRef.None, onBeforeSpawned);
            return instance;
        }

        public void Despawn(NetworkObject networkObject)
        {
            if (networkObject == null || networkObject.Runner != this || !networkObject.IsValid) return;
            if (End(networkObject)) Destroy(networkObject.gameObject);
        }

        public void LoadScene(string sceneName)
        {
            if (!IsRunning) throw new InvalidOperationException("LoadScene needs a running NetworkRunner.");

            foreach (var callback in Callbacks()) Guard(() => callback.OnSceneLoadStart(this));

            // The old scene's network objects leave with it; those kept across loads stay.
            foreach (var obj in spawned.ToArray())
            {
                if (obj != null && obj.gameObject.scene.name != KeptSceneName) Despawn(obj);
            }

            loadingScene = true;
            if (sceneManager == null) sceneManager = gameObject.AddComponent<NetworkSceneManagerDefault>();
            sceneManager.LoadEngineScene(sceneName);
        }

        internal bool TryGetLocalInput<T>(out T input) where T : struct, INetworkInput
        {
            if (localInput is T value)
            {
                input = value;
                return true;
            }

            input = default;
            return false;
        }

        // Called from NetworkObject.OnDestroy: the engine destroyed a spawned object without Despawn.
        internal void ObjectDestroyed(NetworkObject obj)
        {
            End(obj);
        }

        private void OnDestroy()
        {
            if (IsRunning) ShutdownCore(ShutdownReason.Ok);
        }

        private void Attach(NetworkObject obj, PlayerRef inputAuthority, OnBeforeSpawned onBeforeSpawned)
        {
            obj.Attach(this, inputAuthority);
            spawned.Add(obj);
            onBeforeSpawned?.Invoke(this, obj);

            foreach (var behaviour in obj.Behaviours)
            {
                if (!obj.IsValid) break;
                if (behaviour != null) Guard(behaviour.Spawned);
            }
        }

        private bool End(NetworkObject obj)
        {
            int index = spawned.FindIndex(o => ReferenceEquals(o, obj));
            if (index < 0) return false;
            spawned.RemoveAt(index);

            foreach (var behaviour in obj.Behaviours)
            {
                if (behaviour is not null) Guard(() => behaviour.Despawned(this, true));
            }

            foreach (var pair in playerObjects.Where(p => ReferenceEquals(p.Value, obj)).ToArray())
            {
                playerObjects.Remove(pair.Key);
            }

            obj.Detach();
            return true;
        }

        private void SpawnSceneObjects()
        {
            foreach (var obj in FindObjectsByType<NetworkObject>())
            {
                if (obj != null && !obj.WasSpawned && obj.gameObject.scene.IsValid())
                {
                    Attach(obj, PlayerRef.None, null);
                }
            }
        }

        private void OnEngineSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (!IsRunning) return;

            SpawnSceneObjects();

            if (loadingScene)
            {
                loadingScene = false;
                foreach (var callback in Callbacks()) Guard(() => callback.OnSceneLoadDone(this));
            }
        }

        private void Tick()
        {
            CurrentTick++;
            foreach (var obj in spawned.ToArray())
            {
                if (obj == null) End(obj);
            }

            localInput = null;
            if (ProvideInput)
            {
                var slot = new NetworkInput.Slot();
                foreach (var callback in Callbacks()) Guard(() => callback.OnInput(this, new NetworkInput(slot)));
                localInput = slot.Value;
            }

            // Over a copy: spawning and despawning inside a tick is safe.
            foreach (var obj in spawned.ToArray())
            {
                foreach (var behaviour in obj.Behaviours)
                {
                    if (!IsRunning || !obj.IsValid) break;
                    if (behaviour != null && behaviour.isActiveAndEnabled) Guard(behaviour.FixedUpdateNetwork);
                }
            }
        }

        private void RenderAll()
        {
            foreach (var obj in spawned.ToArray())
            {
                foreach (var behaviour in obj.Behaviours)
                {
                    if (!IsRunning || !obj.IsValid) break;
                    if (behaviour != null && behaviour.isActiveAndEnabled) Guard(behaviour.Render);
                }
            }
        }

        private void ShutdownCore(ShutdownReason reason)
        {
            shuttingDown = true;
            while (spawned.Count > 0)
            {
                var obj = spawned[spawned.Count - 1];
                bool alive = obj != null;
                End(obj);
                if (alive) Destroy(obj.gameObject);
            }
            shuttingDown = false;

            IsRunning = false;
            running.Remove(this);
            SceneManager.sceneLoaded -= OnEngineSceneLoaded;
            playerObjects.Clear();
            localInput = null;
            loadingScene = false;
            if (SessionInfo != null) SessionInfo.PlayerCount = 0;

            var toldOf = Callbacks();
            callbacks.Clear();
            foreach (var callback in toldOf) Guard(() => callback.OnShutdown(this, reason));
        }

        // Engine reset: forget everything without calling back into game code.
        private void Abandon()
        {
            foreach (var obj in spawned)
            {
                if (obj is not null) obj.Detach();
            }

            spawned.Clear();
            playerObjects.Clear();
            callbacks.Clear();
            IsRunning = false;
            SceneManager.sceneLoaded -= OnEngineSceneLoaded;
        }

        private INetworkRunnerCallbacks[] Callbacks()
        {
            callbacks.RemoveAll(c => c is UnityEngine.Object o && o == null);
            return callbacks.ToArray();
        }

        private static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    public enum GameMode
    {
        Single = 1,
        Shared,
        Server,
        Host,
        Client,
        AutoHostOrClient,
    }

    public enum ShutdownReason
    {
        Ok,
        Error,
        AlreadyRunning,
        InvalidArguments,
    }

    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public int? PlayerCount;
        public SceneRef? Scene;
        public NetworkSceneManagerDefault SceneManager;
        public Photon.Realtime.MatchmakingMode? MatchmakingMode;
        public bool? EnableClientSessionCreation;
        public Dictionary<string, SessionProperty> SessionProperties;
    }

    public class StartGameResult
    {
        internal StartGameResult(bool ok, ShutdownReason reason, string error)
        {
            Ok = ok;
            ShutdownReason = reason;
            ErrorMessage = error;
        }

        public bool Ok { get; }
        public ShutdownReason ShutdownReason { get; }
        public string ErrorMessage { get; }
    }

    public class SessionInfo
    {
        public string Name { get; internal set; }
        public string Region { get; internal set; }
        public int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }
        public bool IsOpen { get; set; }
        public bool IsVisible { get; set; }
    }

    public class SessionProperty
    {
        public static implicit operator SessionProperty(string value) => new SessionProperty();
    }
}
