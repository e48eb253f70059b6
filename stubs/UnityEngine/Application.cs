// Stand-in for UnityEngine's Application, Screen, Cursor and Resources (the engine cannot be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        public static void Quit()
        {
            // This only sets a flag, and the program keeps running, unlike a Unity player, which
            // closes.
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
        }

        public static bool CanStreamedLevelBeLoaded(string levelName) => Scenes.Registered(levelName) != null;
    }

    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public static class Screen
    {
        private static readonly Resolution display = new Resolution
        {
            width = 1920,
            height = 1080
        };

        public static Resolution currentResolution => display;
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            // The new size takes effect at once, capped at 1920 by 1080, whereas Unity switches
            // resolution only when the current frame ends.
            width = Math.Min(w, display.width);
            height = Math.Min(h, display.height);
            fullScreenMode = mode;
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () =>
            {
                width = display.width;
                height = display.height;
                fullScreenMode = FullScreenMode.FullScreenWindow;
            };
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; } = CursorLockMode.None;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () =>
            {
                visible = true;
                lockState = CursorLockMode.None;
            };
        }
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> builtins = new Dictionary<string, Object>();

        // The engine's built-in resources: only the legacy runtime font is asked for.
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!builtins.TryGetValue(path, out Object found) || Object.IsNull(found))
            {
                // Only a .ttf path asked for as a Font gives an object here, a new Font; every
                // other built-in resource gives null, unlike Unity.
                found = path.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) && typeof(T).IsAssignableFrom(typeof(Font))
                    ? new Font(System.IO.Path.GetFileNameWithoutExtension(path))
                    : null;
                if (found == null) return null;
                builtins[path] = found;
            }
            return found as T;
        }
    }
}
