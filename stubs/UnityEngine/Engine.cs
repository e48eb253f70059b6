// Stand-in for the engine's native core: object registry, messages, scenes (the engine cannot be had here).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class SceneData
    {
        private static int nextHandle = 1;

        public readonly int handle = nextHandle++;
        public string name;
        public int buildIndex;
    }

    internal static class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Collider> colliders = new List<Collider>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<Component> deferred = new List<Component>();
        private static readonly List<(Object obj, float due)> pendingDestroy = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();

        internal static int PrefabDepth;
        internal static int DeferDepth;
        internal static SceneData ActiveScene;
        internal static SceneData BuildingScene;
        private static SceneData dontDestroyScene;

        internal static void Quit()
        {
            // As on quitting: every live root gets OnDisable and OnDestroy, so game code lets go
            // of its static lists and events before the next start.
            foreach (GameObject go in objects.ToArray())
            {
                if (!go.isAsset && !go.destroyed && go.transform.parentTransform is null) DestroyGameObject(go);
            }
        }

        internal static void Clear()
        {
            foreach (GameObject go in objects.ToArray())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            behaviours.Clear();
            colliders.Clear();
            pendingStart.Clear();
            deferred.Clear();
            pendingDestroy.Clear();
            PrefabDepth = 0;
            DeferDepth = 0;
            ActiveScene = null;
            BuildingScene = null;
            dontDestroyScene = null;
        }

        // ---- registry ----

        internal static void Register(GameObject go)
        {
            if (PrefabDepth > 0)
            {
                go.isAsset = true;
                return;
            }
            go.sceneData = BuildingScene ?? ActiveSceneOrDefault();
            objects.Add(go);
        }

        internal static SceneData ActiveSceneOrDefault()
        {
            return ActiveScene ??= new SceneData { name = "Untitled", buildIndex = -1 };
        }

        internal static SceneData DontDestroyScene()
        {
            return dontDestroyScene ??= new SceneData { name = "DontDestroyOnLoad", buildIndex = -1 };
        }

        internal static void MoveToScene(GameObject go, SceneData scene)
        {
            if (go.isAsset || scene == null) return;
            go.sceneData = scene;
            foreach (Transform child in go.transform.children) MoveToScene(child.gameObject, scene);
        }

        internal static int RootIndex(Transform t)
        {
            int i = 0;
            foreach (GameObject go in objects)
            {
                if (ReferenceEquals(go.transform, t)) return i;
                if (go.transform.parentTransform is null) i++;
            }
            return 0;
        }

        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            // Index loops: the lists may grow while a caller looks at the results.
            for (int i = 0; i < objects.Count; i++)
            {
                GameObject go = objects[i];
                if (go.destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(go))
                {
                    yield return go;
                    continue;
                }
                List<Component> list = go.components;
                for (int j = 0; j < list.Count; j++)
                {
                    Component c = list[j];
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        // ---- messages ----

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObjectRef;
            if (go.isAsset) return;
            if (c is MonoBehaviour mb) behaviours.Add(mb);
            if (c is Collider col) colliders.Add(col);
            if (DeferDepth > 0)
            {
                deferred.Add(c);
                return;
            }
            if (go.activeInHierarchy) ActivateComponent(c);
        }

        internal static void BeginDefer()
        {
            DeferDepth++;
        }

        internal static void EndDefer()
        {
            if (--DeferDepth > 0) return;
            while (deferred.Count > 0)
            {
                Component[] batch = deferred.ToArray();
                deferred.Clear();
                foreach (Component c in batch)
                {
                    if (!c.destroyed && c.gameObjectRef.activeInHierarchy) ActivateComponent(c);
                }
            }
        }

        internal static void Activate(GameObject go)
        {
            if (go.isAsset || go.destroyed || !go.activeInHierarchy) return;
            if (DeferDepth > 0)
            {
                deferred.AddRange(go.components);
            }
            else
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (!go.activeInHierarchy) return;
                    ActivateComponent(c);
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Activate(child.gameObject);
            }
        }

        private static void ActivateComponent(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                if (c is MonoBehaviour) Send(c, "Awake");
                if (c.destroyed || !c.gameObjectRef.activeInHierarchy) return;
            }
            if (c is Behaviour b && b.enabled && !b.enableNotified)
            {
                b.enableNotified = true;
                if (b is MonoBehaviour mb)
                {
                    Send(mb, "OnEnable");
                    QueueStart(mb);
                }
            }
        }

        internal static void Deactivate(GameObject go)
        {
            if (go.isAsset) return;
            foreach (Component c in go.components.ToArray())
            {
                DisableComponent(c);
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            }
        }

        private static void DisableComponent(Component c)
        {
            if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
            if (c is Behaviour b && b.enableNotified)
            {
                b.enableNotified = false;
                if (b is MonoBehaviour) Send(b, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            GameObject go = b.gameObjectRef;
            if (b.destroyed || go is null || go.isAsset || !b.awoken || !go.activeInHierarchy) return;
            if (b.enabled && !b.enableNotified)
            {
                b.enableNotified = true;
                if (b is MonoBehaviour mb)
                {
                    Send(mb, "OnEnable");
                    QueueStart(mb);
                }
            }
            else if (!b.enabled && b.enableNotified)
            {
                b.enableNotified = false;
                if (b is MonoBehaviour) Send(b, "OnDisable");
            }
        }

        private static void QueueStart(MonoBehaviour mb)
        {
            if (mb.started || mb.startQueued) return;
            mb.startQueued = true;
            pendingStart.Add(mb);
        }

        internal static void RunPendingStarts()
        {
            while (pendingStart.Count > 0)
            {
                MonoBehaviour[] batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    mb.startQueued = false;
                    if (mb.destroyed || mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
        }

        internal static void RunUpdate(string message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && !mb.destroyed && mb.enableNotified && mb.enabled) Send(mb, message);
            }
            if (behaviours.Count > 0 && behaviours.Exists(b => b.destroyed)) behaviours.RemoveAll(b => b.destroyed);
        }

        // Every live collider in the loaded scenes, in creation order.
        internal static List<Collider> Colliders()
        {
            colliders.RemoveAll(c => c.destroyed);
            return new List<Collider>(colliders);
        }

        // Every live behaviour that is active and enabled, in creation order (for other stand-ins).
        internal static void Send(Component c, string message)
        {
            MethodInfo m = FindMessage(c.GetType(), message);
            if (m == null) return;
            try
            {
                // A message returning IEnumerator (Start, most often) runs as a coroutine.
                if (m.Invoke(c, null) is System.Collections.IEnumerator routine && c is MonoBehaviour mb && !mb.destroyed
                    && mb.gameObjectRef.activeInHierarchy)
                {
                    // Any message whose method returns an IEnumerator starts a coroutine here,
                    // Update included, whereas Unity allows this for Start and reports an error
                    // for an Update coroutine.
                    Coroutines.Start(mb, routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, c);
            }
        }

        internal static MethodInfo FindMessage(Type type, string message)
        {
            var key = (type, message);
            if (messageCache.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (found != null) break;
            }
            messageCache[key] = found;
            return found;
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            // While PrefabDepth is above zero, a component on an asset is destroyed at once,
            // unlike Unity, whose Destroy waits for the end of the frame.
            if (obj is Component c && c.gameObjectRef is not null && c.gameObjectRef.isAsset && PrefabDepth > 0)
            {
                obj.DestroyNow();
                return;
            }
            pendingDestroy.Add((obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void RunPendingDestroys()
        {
            bool any = true;
            while (any)
            {
                any = false;
                for (int i = 0; i < pendingDestroy.Count; i++)
                {
                    var (obj, due) = pendingDestroy[i];
                    if (due > Time.time + 1e-5f && !obj.destroyed) continue;
                    pendingDestroy.RemoveAt(i);
                    i--;
                    if (!obj.destroyed)
                    {
                        obj.DestroyNow();
                        any = true;
                    }
                }
            }
        }

        internal static void DestroyGameObject(GameObject go)
        {
            if (go is null || go.destroyed) return;
            if (!go.isAsset && go.activeInHierarchy) Deactivate(go);
            SendDestroy(go);
            go.transform.parentTransform?.children.Remove(go.transform);
            go.transform.parentTransform = null;
        }

        private static void SendDestroy(GameObject go)
        {
            if (go.destroyed) return;
            go.destroyed = true;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (mb.awoken && !go.isAsset) Send(mb, "OnDestroy");
                }
                c.destroyed = true;
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                SendDestroy(child.gameObject);
            }
            objects.Remove(go);
        }

        internal static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            GameObject go = c.gameObjectRef;
            if (go is not null && !go.isAsset)
            {
                DisableComponent(c);
                if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
            }
            c.destroyed = true;
            go?.RemoveComponent(c);
        }

        // ---- scenes ----

        internal static void UnloadAllButKept()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || go.transform.parentTransform is not null) continue;
                if (go.sceneData != null && go.sceneData == dontDestroyScene) continue;
                DestroyGameObject(go);
            }
        }

        internal static SceneData BuildScene(string name, int buildIndex, Action build)
        {
            UnloadAllButKept();
            var scene = new SceneData { name = name, buildIndex = buildIndex };
            ActiveScene = scene;
            BuildingScene = scene;
            BeginDefer();
            try
            {
                build?.Invoke();
            }
            finally
            {
                BuildingScene = null;
                EndDefer();
            }
            Time.OnLevelLoaded();
            return scene;
        }
    }
}
