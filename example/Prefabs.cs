using Fusion;
using DradeNor.Gameplay;
using DradeNor.Networking;
using DradeNor.Player;
using DradeNor.UI;
using UnityEngine;

namespace DradeNor.Example
{
    /// <summary>
    /// The prefab assets, as the project's prefab files would hold them: made inside
    /// EngineLoop.PrefabScope(), so they live in no scene and get no messages.
    /// </summary>
    public sealed class Prefabs
    {
        public GameObject Player { get; private set; }
        public GameObject Food { get; private set; }
        public GameObject PowerOrb { get; private set; }
        public GameObject Projectile { get; private set; }

        internal static Prefabs Make()
        {
            var prefabs = new Prefabs();
            using (EngineLoop.PrefabScope())
            {
                prefabs.Projectile = MakeProjectile();
                prefabs.Player = MakePlayer(prefabs.Projectile);
                prefabs.Food = MakeFood();
                prefabs.PowerOrb = MakePowerOrb();
            }
            return prefabs;
        }

        private static GameObject MakePlayer(GameObject projectile)
        {
            var root = new GameObject("Player");
            root.AddComponent<NetworkObject>();
            root.AddComponent<NetworkCharacterController>();

            // NetworkCharacterController brings its CharacterController along (RequireComponent).
            var body = root.GetComponent<CharacterController>() ?? root.AddComponent<CharacterController>();
            body.height = 2f;
            body.radius = 0.5f;
            body.center = new Vector3(0f, 1f, 0f);

            root.AddComponent<NetworkPlayerController>();
            root.AddComponent<PlayerSize>();
            var shooter = root.AddComponent<PlayerShooter>();
            Game.Set(shooter, "projectilePrefab", projectile.GetComponent<NetworkObject>());
            root.AddComponent<PlayerPowerups>();
            root.AddComponent<BotBrain>();
            root.AddComponent<PlayerVoiceIdentity>();
            root.AddComponent<PlayerNameplate>();
            root.AddComponent<FloatingVisual>();
            root.AddComponent<HitboxSizeSync>();

            // First child: the model that PlayerSize scales and FloatingVisual floats.
            var model = Art.Model("Model", root.transform, Art.Lit("Player Body"));
            model.transform.localPosition = new Vector3(0f, 1f, 0f);

            // Then the hitbox, which HitboxSizeSync keeps the size of the body.
            var hitboxObject = new GameObject("Hitbox");
            hitboxObject.transform.SetParent(root.transform, false);
            hitboxObject.AddComponent<Hitbox>();

            Art.SetLayer(root, LayerMask.NameToLayer("Player"));
            return root;
        }

        private static GameObject MakeFood()
        {
            var root = new GameObject("Food");
            root.AddComponent<NetworkObject>();
            root.AddComponent<FoodPickup>();
            var model = Art.Model("Model", root.transform, Art.Lit("Food"));
            model.transform.localScale = Vector3.one * 0.5f;
            return root;
        }

        private static GameObject MakePowerOrb()
        {
            var root = new GameObject("Power Orb");
            root.AddComponent<NetworkObject>();
            root.AddComponent<PowerUpOrb>();
            var shell = Art.Model("Shell", root.transform, Art.Lit("Orb Shell"));
            shell.transform.localScale = Vector3.one * 0.8f;
            return root;
        }

        private static GameObject MakeProjectile()
        {
            var root = new GameObject("Projectile");
            root.AddComponent<NetworkObject>();
            root.AddComponent<Projectile>();
            var core = Art.Model("Core", root.transform, Art.Lit("Projectile Core"));
            core.transform.localScale = Vector3.one * 0.2f;

            var trailObject = new GameObject("Trail");
            trailObject.transform.SetParent(root.transform, false);
            var trail = trailObject.AddComponent<TrailRenderer>();
            trail.time = 0.15f;
            return root;
        }
    }

    /// <summary>Blank placeholders for the art the project's asset files would hold.</summary>
    internal static class Art
    {
        private static Mesh box;

        public static Material Lit(string name)
        {
            return new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };
        }

        public static Material Unlit(string name)
        {
            return new Material(Shader.Find("Universal Render Pipeline/Unlit")) { name = name };
        }

        /// <summary>A unit cube: the stand-in for every model the project would import.</summary>
        public static Mesh Box()
        {
            if (box != null)
            {
                return box;
            }

            var vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                vertices[i] = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
            }

            box = new Mesh { name = "Box" };
            box.SetVertices(vertices);
            box.SetTriangles(new[]
            {
                0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4,
                2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5,
            }, 0);
            box.RecalculateNormals();
            box.RecalculateBounds();
            return box;
        }

        public static GameObject Model(string name, Transform parent, Material material)
        {
            var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }

            go.GetComponent<MeshFilter>().sharedMesh = Box();
            go.GetComponent<MeshRenderer>().sharedMaterial = material;
            return go;
        }

        public static void SetLayer(GameObject go, int layer)
        {
            go.layer = layer;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                SetLayer(go.transform.GetChild(i).gameObject, layer);
            }
        }

        public static AudioClip Clip(string name)
        {
            // Half a second of silence at 22 kHz.
            return AudioClip.Create(name, 11025, 1, 22050, false);
        }
    }
}
