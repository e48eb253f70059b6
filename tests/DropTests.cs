/*
 * Tests the opening drop onto the island, where bots land, and respawn after elimination, all in
 * the match scene opened directly. EnterMatch pushes bot spawning 1000 seconds away so only the
 * local character and bots spawned explicitly exist. It applies the test's changes before objects
 * wake and waits for the local character. One test checks that harm is ignored during the landing
 * grace and works after it. Another spawns twenty bots and checks that their positions stay inside
 * a 40-unit square yet spread out. The last kills the player far from its pad and expects a
 * respawn back on the pad.
 */
using System;
using System.Linq;
using DradeNor.Example;
using DradeNor.Gameplay;
using DradeNor.Networking;
using DradeNor.Player;
using UnityEngine;
using Xunit;

namespace DradeNor.Tests
{
    public class DropTests : GameTest
    {
        /// <summary>Boots and opens the match scene directly, as GameLauncher allows, with no bots unless asked.</summary>
        private static void EnterMatch(Action onBuilt)
        {
            OpenMatch(() =>
            {
                Game.Set(Find<BotDirector>(), "spawnDelay", 1000f);
                onBuilt();
            });
            RunUntil(() => PlayerSize.Local != null, 3f, "the local character");
        }

        /// <summary>
        /// Returns the x and z components as a vector, unlike the bot tests' helper of the same
        /// name, so callers can take 2D distances.
        /// </summary>
        private static Vector2 Flat(Vector3 v) => new Vector2(v.x, v.z);

        [Fact]
        public void PlayerDropsOntoTheIslandUnhurtDuringGrace()
        {
            EnterMatch(() =>
            {
                // The 60-unit drop height is what the check that the player starts above 50 relies
                // on.
                Game.Set(Find<GameLauncher>(), "dropHeight", 60f);
                Game.Set(Find<MatchManager>(), "landingGrace", 5f);
            });
            var me = PlayerSize.Local;
            var storm = Find<FireStorm>();

            Assert.True(me.transform.position.y > 50f, "starts high: " + me.transform.position);
            // The player starts over the storm's starting circle, measured horizontally.
            Assert.True(Vector2.Distance(Flat(me.transform.position), Flat(storm.Center)) < storm.StartRadius);

            // Damage and a kill during the five-second grace must both be ignored.
            me.Shrink(10f);
            me.Kill();
            Assert.False(me.IsEliminated);

            var body = me.GetComponent<NetworkPlayerController>();
            // The 4.5-second limit keeps the landing inside the five-second grace, so the checks
            // after it still run before combat opens.
            RunUntil(() => body.IsGrounded, 4.5f, "the landing");
            Assert.InRange(me.transform.position.y, -0.1f, 0.1f);
            Assert.False(me.IsEliminated);

            // After the grace, the same Kill call now eliminates.
            RunUntil(() => PlayerSize.CombatEnabled, 3f, "the grace to end");
            me.Kill();
            Assert.True(me.IsEliminated);
        }

        [Fact]
        public void ScatteredDropsStayOverDryLand()
        {
            // The assertions below treat the 40-by-40 square around the origin as dry land.
            EnterMatch(() => Find<BoxCollider>().transform.localScale = new Vector3(40f, 10f, 40f));
            var launcher = Find<GameLauncher>();

            // Indices 0 to 19 give twenty separate drop positions.
            var drops = Enumerable.Range(0, 20).Select(i => launcher.SpawnBot(i).transform.position).ToArray();

            Assert.All(drops, p => Assert.True(Mathf.Abs(p.x) < 20f && Mathf.Abs(p.z) < 20f, "over the lake: " + p));
            // At least one drop must land more than 8 units from the centre, so they are not all
            // bunched in the middle.
            Assert.True(drops.Max(p => Flat(p).magnitude) > 8f, "still scattered");
        }

        [Fact]
        public void EliminatedPlayerRespawnsAtItsSpawnAfterTheDelay()
        {
            EnterMatch(() =>
            {
                // The delay is set on the player prefab, before the local character is spawned
                // from it.
                Game.Set(Game.Prefabs.Player.GetComponent<PlayerSize>(), "respawnDelay", 1f);
                Game.Set(Find<GameLauncher>(), "dropHeight", 0f);
                Game.Set(Find<MatchManager>(), "landingGrace", 0f);
            });
            var me = PlayerSize.Local;
            Run(0.5f);
            // Moving far from the pad lets the position check below tell a respawn at the pad
            // apart from reviving in place.
            Teleport(me, new Vector3(30f, 0.1f, 30f));

            me.Kill();
            Run(0.5f);
            Assert.True(me.IsEliminated);
            // Half a second has already passed, so the respawn must come within one second of the
            // kill.
            RunUntil(() => !me.IsEliminated, 1f, "the respawn");

            var pad = SpawnPoint.All.First(p => p.name == "Spawn Point 00");
            Assert.True(Vector2.Distance(Flat(pad.SpawnPosition), Flat(me.transform.position)) < 0.1f, "back at its pad: " + me.transform.position);
        }
    }
}
