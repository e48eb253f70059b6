// Stand-in for UnityEngine's PlayerPrefs, kept in a JSON file (the engine cannot be had here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // Each value keeps its type, as the engine's do: an int is not read back by GetFloat.
        private static Dictionary<string, object> values;

        // DRADENOR_PREFS names the file; otherwise it lives in the user's data folder.
        internal static string FilePath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("DRADENOR_PREFS");
                if (!string.IsNullOrEmpty(path)) return path;
                string root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (string.IsNullOrEmpty(root)) root = Path.Combine(Path.GetTempPath(), "DradeNor-data");
                return Path.Combine(root, "DradeNor", "prefs.json");
            }
        }

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null) Load();
                return values;
            }
        }

        private static void Load()
        {
            values = new Dictionary<string, object>();
            string path = FilePath;
            try
            {
                if (!File.Exists(path)) return;
                using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path));
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    JsonElement v = p.Value.GetProperty("value");
                    switch (p.Value.GetProperty("type").GetString())
                    {
                        case "int":
                            values[p.Name] = v.GetInt32();
                            break;
                        case "float":
                            values[p.Name] = v.GetSingle();
                            break;
                        default:
                            values[p.Name] = v.GetString();
                            break;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException || e is UnauthorizedAccessException
                || e is KeyNotFoundException || e is InvalidOperationException || e is FormatException)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
            }
        }

        public static void SetInt(string key, int value) => Values[key] = value;

        public static void SetFloat(string key, float value) => Values[key] = value;

        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static int GetInt(string key) => GetInt(key, 0);

        public static int GetInt(string key, int defaultValue) =>
            Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);

        public static float GetFloat(string key, float defaultValue) =>
            Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue;

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

        public static void Save()
        {
            string path = FilePath;
            var file = new Dictionary<string, object>();
            foreach (var pair in Values)
            {
                string type = pair.Value is int ? "int" : pair.Value is float ? "float" : "string";
                file[pair.Key] = new Dictionary<string, object> { { "type", type }, { "value", pair.Value } };
            }
            try
            {
                string dir = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                File.WriteAllText(path, JsonSerializer.Serialize(file, new JsonSerializerOptions { WriteIndented = true }));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                Debug.LogWarning("PlayerPrefs: could not write " + path + ": " + e.Message);
            }
        }

        /// <summary>
        /// Clearing the cache on reset drops every value set since the last Save, because nothing
        /// writes them first; Unity writes preferences to disk by itself when the application
        /// quits, so here Save must be called for values to last.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            // A restarted engine reads the file again.
            EngineLoop.Resetting += () => values = null;
        }
    }
}
