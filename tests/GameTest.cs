using System;
using System.IO;
using System.Reflection;
using DradeNor.Networking;
using Fusion;
using UnityEngine.SceneManagement;
using DradeNor.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DradeNor.Tests
{
    /// <summary>
    /// Each test starts from a clean engine: no objects, a fresh PlayerPrefs file, signed out,
    /// a seeded Random, the game booted at its first scene as the start boots it.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        private readonly string prefsDir = Path.Combine(Path.GetTempPath(), "dradenor-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Directory.CreateDirectory(prefsDir);
            Environment.SetEnvironmentVariable("DRADENOR_PREFS", Path.Combine(prefsDir, "prefs.json"));
            UnityEngine.Random.InitState(1234);
            ForgetSignIn();
        }

        /// <summary>Drops PlayerProfile's cached sign-in task: a fresh process would start with none.</summary>
        protected static void ForgetSignIn()
        {
            typeof(PlayerProfile).GetField("signIn", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Boots the game; <paramref name="onSceneBuilt"/> may change a scene's objects before they wake.</summary>
        protected static void Boot(Action<string> onSceneBuilt = null)
        {
            Game.Boot(onSceneBuilt);
        }

        /// <summary>Opens GameScene directly, as GameLauncher allows; <paramref name="configure"/> changes its objects before they wake.</summary>
        protected static void OpenMatch(Action configure)
        {
            Boot(scene =>
            {
                if (scene == "GameScene")
                {
                    configure();
                }
            });
            SceneManager.LoadScene("GameScene");
        }

        protected static void Teleport(Component body, Vector3 position) =>
            body.GetComponent<NetworkCharacterController>().Teleport(position);

        protected static void Do(params string[] commands)
        {
            foreach (string command in commands)
            {
                Game.Do(command);
            }
        }

        protected static void Run(float seconds) => EngineLoop.Run(seconds);

        protected static string Screen() => Game.Screen();

        /// <summary>Runs frames until the condition holds, failing after the given simulated time.</summary>
        protected static void RunUntil(Func<bool> condition, float seconds, string what)
        {
            for (float t = 0f; t < seconds; t += 1f / 60f)
            {
                if (condition())
                {
                    return;
                }

                EngineLoop.Frame();
            }

            Assert.True(condition(), "timed out waiting for " + what + "\n" + Screen());
        }

        protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();

        protected static T[] FindAll<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsByType<T>(FindObjectsSortMode.None);

        public void Dispose()
        {
            EngineLoop.Reset();
            try
            {
                Directory.Delete(prefsDir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
