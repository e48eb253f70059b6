// Stand-in-only API: drives the engine's player loop, scenes and prefab assets (the engine cannot be had here).
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Simulates the engine's player loop, scenes and prefab scope over shared static state. Each
    /// Frame advances Time and runs EarlyUpdate, scene steps, pending Starts, NetworkTick, Starts
    /// again, Update, coroutines, posted continuations, LateUpdate, Render and then pending
    /// destroys, in that order. Reset quits and clears every registry, the posted queue and Time,
    /// so the next LoadFirstScene runs the AfterSceneLoad initializers again. A handler that throws
    /// in Raise is logged and the later handlers still run.
    /// </summary>
    public static class EngineLoop
    {
        private static readonly LoopSynchronizationContext context = new LoopSynchronizationContext();
        private static bool firstSceneLoaded;

        public static event Action Resetting;
        public static event Action EarlyUpdate;
        public static event Action NetworkTick;
        public static event Action Render;

        public static bool QuitRequested { get; internal set; }

        public static void Reset()
        {
            Within(() =>
            {
                Engine.Quit();
                context.RunPending();
                Resetting?.Invoke();
                Engine.Clear();
                Coroutines.Clear();
                Scenes.Clear();
                SceneManagement.SceneManager.Clear();
                context.Clear();
                Time.Reset();
                QuitRequested = false;
                firstSceneLoaded = false;
            });
        }

        public static void RegisterScene(string name, int buildIndex, Action build)
        {
            Scenes.Register(name, buildIndex, build);
        }

        public static void LoadFirstScene(string name)
        {
            Within(() =>
            {
                Scenes.Entry entry = Scenes.Lookup(name);
                if (entry == null) return;
                Scenes.Build(entry);
                if (!firstSceneLoaded)
                {
                    firstSceneLoaded = true;
                    RuntimeInitializers.Run(RuntimeInitializeLoadType.AfterSceneLoad);
                }
                context.RunPending();
            });
        }

        public static void Frame()
        {
            if (QuitRequested) return;
            Within(() =>
            {
                Time.Advance();
                Raise(EarlyUpdate);
                Scenes.Step();
                Engine.RunPendingStarts();
                Raise(NetworkTick);
                // Objects spawned in the tick start before their first Update, as the engine's do.
                Engine.RunPendingStarts();
                Engine.RunUpdate("Update");
                Coroutines.Step();
                context.RunPending();
                Engine.RunUpdate("LateUpdate");
                Raise(Render);
                Engine.RunPendingDestroys();
            });
        }

        public static void Run(float seconds)
        {
            // With a FrameStep of 0.02, Run(1f) gives 50 frames, and a negative duration gives 0;
            // the loop also stops early once QuitRequested is set.
            int frames = Mathf.Max(0, (int)Math.Round(seconds / Time.FrameStep));
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Frame();
            }
        }

        public static IDisposable PrefabScope()
        {
            Engine.PrefabDepth++;
            return new Scope();
        }

        private sealed class Scope : IDisposable
        {
            private bool disposed;

            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                if (Engine.PrefabDepth > 0) Engine.PrefabDepth--;
            }
        }

        private static void Raise(Action hooks)
        {
            if (hooks == null) return;
            foreach (Action hook in hooks.GetInvocationList())
            {
                try
                {
                    hook();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // The thread driving the loop keeps the loop's SynchronizationContext (as the engine's main thread
        // does), so awaits started by the game, also from a click between frames, come back to the loop.
        private static void Within(Action action)
        {
            if (SynchronizationContext.Current != context) SynchronizationContext.SetSynchronizationContext(context);
            action();
        }
    }

    internal sealed class LoopSynchronizationContext : SynchronizationContext
    {
        private readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        private readonly object gate = new object();
        private int generation;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            d(state);
        }

        public override SynchronizationContext CreateCopy() => this;

        internal void Clear()
        {
            lock (gate)
            {
                queue.Clear();
                generation++;
            }
        }

        internal void RunPending()
        {
            int count;
            lock (gate)
            {
                count = queue.Count;
            }
            // Continuations posted while running wait for the next frame, as the engine's do.
            for (int i = 0; i < count; i++)
            {
                (SendOrPostCallback d, object state) item;
                lock (gate)
                {
                    if (queue.Count == 0) return;
                    item = queue.Dequeue();
                }
                try
                {
                    item.Item1(item.Item2);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }

    internal static class RuntimeInitializers
    {
        internal static void Run(RuntimeInitializeLoadType when)
        {
            var seen = new HashSet<Assembly>();
            var pending = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var methods = new List<MethodInfo>();
            while (pending.Count > 0)
            {
                Assembly a = pending.Dequeue();
                if (!seen.Add(a) || IsFramework(a.GetName().Name)) continue;
                foreach (AssemblyName reference in a.GetReferencedAssemblies())
                {
                    if (IsFramework(reference.Name)) continue;
                    try
                    {
                        pending.Enqueue(Assembly.Load(reference));
                    }
                    catch (Exception)
                    {
                        // not loadable here: nothing of the game's can be in it
                    }
                }
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = Array.FindAll(e.Types, t => t != null);
                }
                foreach (Type t in types)
                {
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic
                        | BindingFlags.DeclaredOnly))
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null && attr.loadType == when && m.GetParameters().Length == 0) methods.Add(m);
                    }
                }
            }
            foreach (MethodInfo m in methods)
            {
                try
                {
                    m.Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static bool IsFramework(string name) =>
            name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
            || name.StartsWith("xunit", StringComparison.Ordinal) || name == "netstandard" || name == "mscorlib"
            || name.StartsWith("testhost", StringComparison.Ordinal) || name.StartsWith("NuGet", StringComparison.Ordinal)
            || name.StartsWith("Newtonsoft", StringComparison.Ordinal);
    }
}
