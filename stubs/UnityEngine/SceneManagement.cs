// Stand-in for UnityEngine.SceneManagement (the engine cannot be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public int handle => data?.handle ?? 0;
        public string name => data?.name;
        public int buildIndex => data?.buildIndex ?? -1;

        public bool IsValid() => data != null;

        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(Engine.ActiveSceneOrDefault());

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// The mode argument is ignored here, unlike Unity, which honours Additive by keeping the
        /// scenes already loaded.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Scenes.Queue(Scenes.Lookup(sceneName), true);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) =>
            Scenes.Queue(Scenes.Lookup(sceneName), false);
        internal static void Clear()
        {
            sceneLoaded = null;
        }

        internal static void RaiseLoaded(Scene scene)
        {
            // Every load is reported as Single here, whereas Unity reports the mode that was
            // requested.
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }
    }

}

namespace UnityEngine
{
    using UnityEngine.SceneManagement;

    // Scene "files" and build settings: registered by name and build index with the code that builds them.
    internal static class Scenes
    {
        internal sealed class Entry
        {
            public string name;
            public int buildIndex;
            public Action build;
        }

        private sealed class Load
        {
            public Entry entry;
            public AsyncOperation operation;
            public bool immediate;
            public bool loaded;
        }

        private static readonly Dictionary<string, Entry> byName = new Dictionary<string, Entry>();
        private static readonly List<Load> loads = new List<Load>();

        internal static void Clear()
        {
            byName.Clear();
            loads.Clear();
        }

        internal static void Register(string name, int buildIndex, Action build)
        {
            byName[name] = new Entry { name = name, buildIndex = buildIndex, build = build };
        }

        internal static Entry Registered(string name) => name != null && byName.TryGetValue(name, out Entry e) ? e : null;

        internal static Entry Lookup(string name)
        {
            Entry e = Registered(name);
            if (e == null)
            {
                Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings.");
            }
            return e;
        }

        internal static AsyncOperation Queue(Entry entry, bool immediate)
        {
            if (entry == null) return null;
            var load = new Load { entry = entry, operation = new AsyncOperation(), immediate = immediate };
            loads.Add(load);
            return load.operation;
        }

        // Runs once a frame: loading takes a frame, activation waits for allowSceneActivation.
        internal static void Step()
        {
            if (loads.Count == 0) return;
            Load load = loads[0];
            if (!load.loaded && !load.immediate)
            {
                load.loaded = true;
                load.operation.progress = 0.9f;
                return;
            }
            if (!load.immediate && !load.operation.allowSceneActivation) return;
            loads.RemoveAt(0);
            Build(load.entry);
            load.operation.Complete();
        }

        internal static void Build(Entry entry)
        {
            SceneData data = Engine.BuildScene(entry.name, entry.buildIndex, entry.build);
            SceneManager.RaiseLoaded(new Scene(data));
        }
    }
}
