// Stand-in for UnityEngine's Application, Screen, Cursor and Resources (the engine cannot be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static string productName => "DradeNor";
        public static string version => "1.0";
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static string persistentDataPath
        {
            get
            {
                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(root)) root = System.IO.Path.GetTempPath();
                return System.IO.Path.Combine(root, "DradeNor");
            }
        }

        public static event Action quitting;

        public static void Quit()
        {
            if (EngineLoop.QuitRequested) return;
            EngineLoop.QuitRequested = true;
            quitting?.Invoke();
        }

        public static void Quit(int exitCode) => Quit();

        public static bool CanStreamedLevelBeLoaded(string levelName) => Scenes.Registered(levelName) != null;

        public static bool CanStreamedLevelBeLoaded(int levelIndex)
        {
            return levelIndex >= 0 && levelIndex < Scenes.Count;
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () => quitting = null;
        }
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
            height = 1080,
            refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 }
        };

        public static Resolution currentResolution => display;
        public static Resolution[] resolutions => new[] { display };
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static float dpi => 96f;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;

        public static bool fullScreen
        {
            get { return fullScreenMode != FullScreenMode.Windowed; }
            set { fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed; }
        }

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = Math.Min(w, display.width);
            height = Math.Min(h, display.height);
            fullScreenMode = mode;
        }

        public static void SetResolution(int w, int h, bool fullscreen) =>
            SetResolution(w, h, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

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
                found = path.EndsWith(".ttf", StringComparison.OrdinalIgnoreCase) && typeof(T).IsAssignableFrom(typeof(Font))
                    ? new Font(System.IO.Path.GetFileNameWithoutExtension(path))
                    : null;
                if (found == null) return null;
                builtins[path] = found;
            }
            return found as T;
        }

        public static T Load<T>(string path) where T : Object => null;
    }
}
