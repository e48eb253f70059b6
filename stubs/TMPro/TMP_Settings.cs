// Stand-in for TextMeshPro's TMP_Settings, TMP_FontAsset and ShaderUtilities: the essentials a project imports.
using UnityEngine;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject
    {
        public Material material;
    }

    // The project's TMP settings asset, with the default font asset TMP's essentials bring.
    public class TMP_Settings : ScriptableObject
    {
        private const string DefaultFontName = "LiberationSans SDF";
        private const string FontShader = "TextMeshPro/Distance Field";

        private static TMP_Settings settings;

        [SerializeField] private TMP_FontAsset m_defaultFontAsset;

        public static TMP_Settings instance
        {
            get
            {
                if (settings == null) settings = Load();
                return settings;
            }
        }

        public static TMP_FontAsset defaultFontAsset => instance != null ? instance.m_defaultFontAsset : null;

        /// <summary>
        /// Builds a new settings object and font asset in memory each time it runs, where TMP loads
        /// the project's TMP Settings asset from Resources, so no project settings are read here.
        /// </summary>
        private static TMP_Settings Load()
        {
            TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = DefaultFontName;
            font.material = new Material(Shader.Find(FontShader));
            font.material.name = DefaultFontName + " Material";

            TMP_Settings loaded = ScriptableObject.CreateInstance<TMP_Settings>();
            loaded.name = "TMP Settings";
            loaded.m_defaultFontAsset = font;
            return loaded;
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            // Assets made before a reset are gone with it; the next use loads afresh.
            EngineLoop.Resetting += () => settings = null;
        }
    }

    public static class ShaderUtilities
    {
        public static string Keyword_Outline = "OUTLINE_ON";
        public static string Keyword_Underlay = "UNDERLAY_ON";

        public static int ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
        public static int ID_OutlineColor = Shader.PropertyToID("_OutlineColor");
        public static int ID_UnderlaySoftness = Shader.PropertyToID("_UnderlaySoftness");
        public static int ID_UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY");
    }
}
