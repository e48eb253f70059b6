/*
 * Drives the game through scripted input and checks how the player and camera move. PlayTest gives
 * the tests their ways into play. EnterLobby boots the game and clicks through to the Lobby scene.
 * EnterMatch hands OpenMatch a setup action that zeroes the drop height and landing grace and sets
 * bot numbers and timing. SpawnBody, Ahead and Place put an undriven character on the ground in
 * front of the local player. MovementTests measures forward distance, jump height, camera yaw and
 * pitch changes, what pausing blocks, and a ThirdPersonController built at runtime.
 */
using System;
using DradeNor.Example;
using DradeNor.Gameplay;
using DradeNor.Networking;
using DradeNor.Player;
using DradeNor.UI;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DradeNor.Tests
{
    /// <summary>Ways into play shared by the movement, food, shooting and power tests.</summary>
    public abstract class PlayTest : GameTest
    {
        protected static PlayerSize EnterLobby()
        {
            Boot();
            Do("click PLAY");
            // Waits up to 10 seconds until both the Lobby scene is active and a local PlayerSize
            // exists; the string only labels what was awaited.
            RunUntil(() => SceneManager.GetActiveScene().name == "Lobby" && PlayerSize.Local != null, 10f, "the lobby");
            Run(0.2f);
            return PlayerSize.Local;
        }

        /// <summary>GameScene straight away: no drop, no landing grace, <paramref name="bots"/> bots.</summary>
        protected static PlayerSize EnterMatch(int bots = 0)
        {
            OpenMatch(() =>
            {
                // The setup writes private fields by name. fillToPlayers counts the local player
                // too, so two bots give 3.
                Game.Set(Find<GameLauncher>(), "dropHeight", 0f);
                Game.Set(Find<MatchManager>(), "landingGrace", 0f);
                Game.Set(Find<BotDirector>(), "fillToPlayers", 1 + bots);
                Game.Set(Find<BotDirector>(), "spawnDelay", 0.05f);
            });
            // Ready means the local player exists, combat is enabled and PlayerSize.All holds
            // exactly the local player plus the requested bots.
            RunUntil(() => PlayerSize.Local != null && PlayerSize.CombatEnabled && PlayerSize.All.Count == 1 + bots, 10f, "the match");
            Run(0.1f);
            return PlayerSize.Local;
        }

        protected static NetworkRunner Runner => Find<NetworkRunner>();

        /// <summary>A character with no one driving it, spawned the way bots are.</summary>
        protected static PlayerSize SpawnBody(float food)
        {
            // Takes only the PlayerSize of a bot-style spawn; Grow then adds food so the body
            // starts larger than the default.
            var body = Find<GameLauncher>().SpawnBot(7).GetComponent<PlayerSize>();
            body.Grow(food);
            return body;
        }

        /// <summary>On the ground where the crosshair points, <paramref name="distance"/> ahead.</summary>
        protected static Vector3 Ahead(float distance)
        {
            var cam = Find<ThirdPersonCamera>();
            // The aim is flattened before normalizing, so a camera pitched up or down still lands
            // the full distance out horizontally. The result is pinned to y = 0, the ground height
            // these tests assume.
            Vector3 flat = cam.AimDirection;
            flat.y = 0f;
            Vector3 point = cam.AimOrigin + flat.normalized * distance;
            point.y = 0f;
            return point;
        }

        protected static void Place(Component body, Vector3 position)
        {
            // Moves the body through NetworkCharacterController and turns it to face the local
            // player, so PlayerSize.Local must already exist.
            body.GetComponent<NetworkCharacterController>().Teleport(position, Quaternion.LookRotation(PlayerSize.Local.transform.position - position));
        }
    }

    public class MovementTests : PlayTest
    {
        /// <summary>
        /// Measures the distance moved along the direction faced before act ran, so sideways drift
        /// does not count and moving backwards gives a negative number.
        /// </summary>
        private static float Forward(Transform t, Action act)
        {
            Vector3 start = t.position;
            Vector3 forward = t.forward;
            act();
            return Vector3.Dot(t.position - start, forward);
        }

        [Fact]
        public void HoldingWWalksForwardSprintIsFasterSpaceJumps()
        {
            Transform player = EnterLobby().transform;

            // Each run holds the key for 0.5 s and coasts 0.5 s after release, so both distances
            // include slowing down. Sprinting must beat walking by 30 %; for example, a walk of
            // 3.0 needs a sprint above 3.9.
            float walked = Forward(player, () => { Do("hold w"); Run(0.5f); Do("release w"); Run(0.5f); });
            float sprinted = Forward(player, () => { Do("hold leftShift", "hold w"); Run(0.5f); Do("release w", "release leftShift"); Run(0.5f); });
            Assert.True(walked > 2f, "walked " + walked);
            Assert.True(sprinted > walked * 1.3f, $"sprinted {sprinted} vs walked {walked}");

            float ground = player.position.y;
            // 0.15 s after the press the player must be more than half a unit up, and 1.5 s later
            // back within 5 cm of where it started.
            Do("press space");
            Run(0.15f);
            Assert.True(player.position.y > ground + 0.5f, "jumped to " + player.position.y);
            Run(1.5f);
            Assert.InRange(player.position.y, ground - 0.05f, ground + 0.05f);
        }

        [Fact]
        public void MouseTurnsTheViewAndInvertLookFlipsIt()
        {
            EnterLobby();
            var cam = Find<ThirdPersonCamera>();
            float yaw = cam.Yaw, pitch = cam.Pitch;

            // A look of 100, 50 must turn yaw by 12 and pitch by -6, which is 0.12 degrees per
            // input unit. The camera transform's yaw must match the Yaw property.
            Do("look 100 50");
            Run(0.3f);
            Assert.Equal(yaw + 12f, cam.Yaw, 1f);
            Assert.Equal(pitch - 6f, cam.Pitch, 0.5f);
            Assert.Equal(cam.Yaw, cam.transform.eulerAngles.y, 0.5f);

            // Invert look is switched in the pause menu, which escape opens and closes; afterwards
            // the same positive vertical input raises pitch by 6 instead.
            Do("press escape", "click INVERT LOOK Right", "press escape");
            pitch = cam.Pitch;
            Do("look 0 50");
            Run(0.3f);
            Assert.Equal(pitch + 6f, cam.Pitch, 0.5f);
        }

        [Fact]
        public void PauseStopsMovingAndLookingUntilEscapeAgain()
        {
            Transform player = EnterLobby().transform;
            var cam = Find<ThirdPersonCamera>();

            Do("press escape");
            Assert.True(PauseMenu.IsOpen);
            Assert.Contains("INVERT LOOK", Screen());
            Vector3 start = player.position;
            float yaw = cam.Yaw;
            // While paused, holding w and looking 200 units must leave position within 1 cm and
            // yaw within 0.01 degree.
            Do("hold w", "look 200 0");
            Run(0.5f);
            Assert.True(Vector3.Distance(start, player.position) < 0.01f, "moved while paused");
            Assert.Equal(yaw, cam.Yaw, 0.01f);

            Do("press escape");
            Assert.False(PauseMenu.IsOpen);
            Assert.DoesNotContain("INVERT LOOK", Screen());
            // w is still held from before the pause, so the player walks once the menu closes. The
            // 200-unit look turns yaw by 24, the same 0.12 per unit.
            Do("look 200 0");
            Run(0.5f);
            Assert.True(Vector3.Distance(start, player.position) > 1f, "did not move after closing");
            Assert.Equal(yaw + 24f, cam.Yaw, 1f);
        }

        [Fact]
        public void StandAloneControllerWalksOnWAndJumpsOnSpace()
        {
            EnterLobby();
            // The controller starts 5 cm above ground and must land within 0.2 s to report
            // IsGrounded.
            var go = new GameObject("Hero", typeof(CharacterController), typeof(ThirdPersonController));
            go.GetComponent<CharacterController>().center = Vector3.up;
            go.transform.position = new Vector3(30f, 0.05f, 30f);
            var hero = go.GetComponent<ThirdPersonController>();
            Run(0.2f);
            Assert.True(hero.IsGrounded);

            // Distance is measured along the main camera's flattened forward, so w must move the
            // controller relative to the camera.
            Vector3 forward = Camera.main.transform.forward;
            forward.y = 0f;
            Vector3 start = go.transform.position;
            Do("hold w");
            Run(0.5f);
            Do("release w");
            Assert.True(Vector3.Dot(go.transform.position - start, forward.normalized) > 1.5f, "walked " + (go.transform.position - start));

            float ground = go.transform.position.y;
            Do("press space");
            Run(0.15f);
            Assert.True(go.transform.position.y > ground + 0.4f, "jumped to " + go.transform.position.y);
            Run(1f);
            Assert.True(hero.IsGrounded);

            Do("hold w");
            Run(0.3f);
            // With w still held, a zero SpeedMultiplier must bring horizontal velocity to zero
            // within 0.5 s; vertical velocity is not checked.
            hero.SpeedMultiplier = 0f;
            Run(0.5f);
            Do("release w");
            Assert.Equal(0f, new Vector2(hero.Velocity.x, hero.Velocity.z).magnitude, 3);
        }
    }
}
