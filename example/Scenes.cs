using System;
using System.Collections.Generic;
using Fusion;
using DradeNor.Gameplay;
using DradeNor.Networking;
using DradeNor.Player;
using DradeNor.UI;
using UnityEngine;

namespace DradeNor.Example
{
    /// <summary>
    /// The scene files: each method creates the objects its scene holds, with the fields
    /// the scene would have serialized. Objects are made inactive and switched on together
    /// at the end, so every field is in place before the first Awake, as when a scene loads.
    /// </summary>
    internal sealed class Scenes
    {
        private readonly Prefabs prefabs;
        private readonly List<GameObject> roots = new List<GameObject>();

        public Scenes(Prefabs prefabs)
        {
            this.prefabs = prefabs;
        }

        public void Register()
        {
            EngineLoop.RegisterScene("MainMenu", 0, () => Build("MainMenu", MainMenu));
            EngineLoop.RegisterScene("Lobby", 1, () => Build("Lobby", Lobby));
            EngineLoop.RegisterScene("GameScene", 2, () => Build("GameScene", GameScene));
        }

        private void Build(string name, Action build)
        {
            roots.Clear();
            build();
            foreach (var root in roots)
            {
                root.SetActive(true);
            }
            roots.Clear();
            Game.RaiseSceneBuilt(name);
        }

        private GameObject Root(string name, params Type[] components)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            foreach (var type in components)
            {
                go.AddComponent(type);
            }
            roots.Add(go);
            return go;
        }

        // ------------------------------------------------------------------ MainMenu

        private void MainMenu()
        {
            MenuCamera();
            Root("Main Menu", typeof(MainMenuUI), typeof(MenuNavigator));

            var rune = Root("Rune Symbol", typeof(MeshFilter), typeof(MeshRenderer), typeof(MenuSpin));
            Dress(rune, Art.Lit("Rune"));
            rune.transform.position = new Vector3(3.2f, 1.6f, 2f);

            var gear = Root("Settings Gear", typeof(MeshFilter), typeof(MeshRenderer), typeof(MenuSpin));
            Dress(gear, Art.Lit("Gear"));
            gear.transform.position = new Vector3(4.6f, 0.6f, 3f);
            gear.transform.localScale = Vector3.one * 0.6f;
            Game.Set(gear.GetComponent<MenuSpin>(), "degreesPerSecond", -30f);
        }

        private void MenuCamera()
        {
            var cam = Root("Main Camera", typeof(Camera), typeof(AudioListener));
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 1.5f, -6f);
        }

        // ------------------------------------------------------------------ Lobby

        private void Lobby()
        {
            var camera = PlayCamera();

            var ground = Root("Ground", typeof(BoxCollider));
            var box = ground.GetComponent<BoxCollider>();
            box.size = new Vector3(120f, 1f, 120f);
            ground.transform.position = new Vector3(0f, -0.5f, 0f);

            SpawnPoints(8, 8f);
            Network(camera, dropHeight: 0f);

            Root("Lobby", typeof(LobbyController), typeof(LobbyUI));

            Root("Bot Director", typeof(NetworkObject), typeof(BotDirector));

            // A small yard to warm up in, well stocked.
            Game.Set(Food(Vector3.zero), "spawnRadius", 20f);

            Hud(match: false);
            Audio();
            Root("Proximity Voice", typeof(VivoxProximityVoice));
        }

        // ------------------------------------------------------------------ GameScene

        private void GameScene()
        {
            var camera = PlayCamera();

            // The island: wider than the storm's starting ring (radius 90), its top at y = 0.
            var island = Root("Island", typeof(BoxCollider), typeof(MeshFilter), typeof(MeshRenderer));
            island.GetComponent<BoxCollider>().size = Vector3.one;
            Dress(island, Art.Lit("Sand"));
            island.transform.position = new Vector3(0f, -5f, 0f);
            island.transform.localScale = new Vector3(220f, 10f, 220f);

            // The lake around it: a plane a little below the island's top (more than the
            // metre GameLauncher wants between dry land and the water line).
            var lake = Root("Lake", typeof(WaterHazard));
            var surface = Art.Model("Water Surface", lake.transform, Art.Lit("Water"));
            surface.transform.localScale = new Vector3(400f, 0.01f, 400f);
            lake.transform.position = new Vector3(0f, -2f, 0f);

            SpawnPoints(8, 8f);
            Network(camera, dropHeight: null);

            var storm = Root("Fire Storm", typeof(NetworkObject), typeof(FireStorm));
            Game.Set(storm.GetComponent<FireStorm>(), "wallMaterial", Art.Unlit("Fire Wall"));

            Root("Match Manager", typeof(NetworkObject), typeof(MatchManager));

            // Food and orbs over the whole arena, not just its middle.
            var food = Food(Vector3.zero);
            Game.Set(food, "spawnRadius", 80f);
            Game.Set(food, "targetCount", 120);

            var orbs = Root("Power Ups", typeof(NetworkObject), typeof(PowerUpSpawner)).GetComponent<PowerUpSpawner>();
            Game.Set(orbs, "orbPrefab", prefabs.PowerOrb.GetComponent<NetworkObject>());
            Game.Set(orbs, "spawnRadius", 80f);

            var bots = Root("Bot Director", typeof(NetworkObject), typeof(BotDirector));
            Game.Set(bots.GetComponent<BotDirector>(), "arriveGradually", false);

            Hud(match: true);
            Audio();
            Root("Proximity Voice", typeof(VivoxProximityVoice));
        }

        // ------------------------------------------------------------------ Shared pieces

        private ThirdPersonCamera PlayCamera()
        {
            var cam = Root("Main Camera", typeof(Camera), typeof(AudioListener), typeof(ThirdPersonCamera));
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0f, 3f, -6f);
            return cam.GetComponent<ThirdPersonCamera>();
        }

        private void SpawnPoints(int count, float radius)
        {
            for (int i = 0; i < count; i++)
            {
                float angle = i * Mathf.PI * 2f / count;
                var point = Root($"Spawn Point {i:00}", typeof(SpawnPoint));
                point.transform.position = new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
                point.transform.rotation = Quaternion.LookRotation(-point.transform.position.normalized, Vector3.up);
            }
        }

        private void Network(ThirdPersonCamera camera, float? dropHeight)
        {
            var network = Root("Network", typeof(GameLauncher), typeof(PlayerInputProvider));
            var launcher = network.GetComponent<GameLauncher>();
            var input = network.GetComponent<PlayerInputProvider>();

            Game.Set(launcher, "playerPrefab", prefabs.Player.GetComponent<NetworkObject>());
            Game.Set(launcher, "inputProvider", input);
            if (dropHeight.HasValue)
            {
                Game.Set(launcher, "dropHeight", dropHeight.Value);
            }

            Game.Set(input, "playerCamera", camera);
        }

        private FoodSpawner Food(Vector3 centre)
        {
            var food = Root("Food Spawner", typeof(NetworkObject), typeof(FoodSpawner));
            food.transform.position = centre;
            var spawner = food.GetComponent<FoodSpawner>();
            Game.Set(spawner, "foodPrefab", prefabs.Food.GetComponent<NetworkObject>());
            return spawner;
        }

        private void Hud(bool match)
        {
            var hud = Root("HUD",
                typeof(CrosshairHUD), typeof(FoodHUD), typeof(PowerHUD), typeof(DamageFlash),
                typeof(ShotTracerEffect), typeof(PauseMenu));

            if (match)
            {
                hud.AddComponent<StormHUD>();
                hud.AddComponent<KillFeed>();
                hud.AddComponent<MatchStatsHUD>();
                hud.AddComponent<MatchEndScreen>();
                hud.AddComponent<Spectator>();
            }
        }

        private void Audio()
        {
            var audio = Root("Game Audio", typeof(GameAudio));
            var sfx = audio.GetComponent<GameAudio>();
            foreach (var clip in new[]
            {
                "shootClip", "cannonClip", "laserClip", "dryFireClip", "hitClip", "impactClip",
                "hurtClip", "eatClip", "powerUpClip", "healClip", "stormWarningClip",
                "stormClosingClip", "matchStartingClip", "burningLoopClip", "deathClip", "landingClip",
            })
            {
                Game.Set(sfx, clip, Art.Clip(clip.Substring(0, clip.Length - "Clip".Length)));
            }
        }

        private static void Dress(GameObject go, Material material)
        {
            go.GetComponent<MeshFilter>().sharedMesh = Art.Box();
            go.GetComponent<MeshRenderer>().sharedMaterial = material;
        }
    }
}
