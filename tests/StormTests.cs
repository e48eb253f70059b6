/*
 * Runs xUnit match tests that tune the storm, HUD and food settings by field name through
 * Game.Set, then advance play with Run and RunUntil and check screen text, player size,
 * elimination, stage events and console audio lines. Storm and Stage build the storm setup that
 * each test hands to StartMatch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DradeNor.Example;
using DradeNor.Gameplay;
using DradeNor.Player;
using Fusion;
using UnityEngine;
using Xunit;

namespace DradeNor.Tests
{
    public class StormTests : MatchTest
    {
        /// <summary>
        /// The lambda defers the field writes until StartMatch invokes it. Zero landing grace, a
        /// 0.3 s calm and a 0.2 s warning keep every phase within the short RunUntil limits.
        /// </summary>
        private static Action Storm(float radius, params FireStorm.Stage[] stages) => () =>
        {
            var storm = Find<FireStorm>();
            Game.Set(storm, "startRadius", radius);
            Game.Set(storm, "landingGrace", 0f);
            Game.Set(storm, "openingCalm", 0.3f);
            Game.Set(storm, "stages", stages);
            Game.Set(Find<DradeNor.UI.StormHUD>(), "warnBefore", 0.2f);
        };

        /// <summary>
        /// Each stage reveals for 0.3 s and then closes over 0.3 s, with a default damage of 0.05
        /// per second.
        /// </summary>
        private static FireStorm.Stage Stage(float fraction, float damage = 0.05f) =>
            new FireStorm.Stage { revealSeconds = 0.3f, closeSeconds = 0.3f, endRadiusFraction = fraction, damagePerSecond = damage };

        [Fact]
        public void TimerWordsFollowThePhases()
        {
            StartMatch(1, Storm(90f, Stage(0.8f), Stage(0.6f)));

            Assert.Contains("STORM FORMING", Screen());
            RunUntil(() => Screen().Contains("FIRE CLOSES IN 1s"), 1f, "the warning");
            RunUntil(() => Screen().Contains("GET TO THE CIRCLE"), 1f, "the reveal");
            RunUntil(() => Screen().Contains("FIRE CLOSING"), 1f, "the close");
            Assert.Contains("THE FIRE IS CLOSING IN", Screen());
            RunUntil(() => Screen().Contains("STORM STAGE 2"), 1f, "the next stage's banner");
        }

        [Fact]
        public void PlayerOutsideTheRingShrinks()
        {
            // Start radius 4 with fraction 0.5 closes the ring to 2, and the heavier 0.4 damage
            // burns the grown player quickly.
            StartMatch(1, Storm(4f, Stage(0.5f, damage: 0.4f)));
            var local = PlayerSize.Local;
            local.Grow(1f);

            // The player must shrink below size 2 within 2 s and still not be eliminated.
            RunUntil(() => local.Size < 2f, 2f, "the fire to burn the player");
            Assert.False(local.IsEliminated);
            Assert.Contains("GET TO THE SAFE ZONE", Screen());
        }

        [Fact]
        public void StagesRunInOrderWithEachCircleInsideTheLast()
        {
            var stages = new List<int>();
            var circles = new List<(Vector3 centre, float radius)>();
            // The handler lives in a variable so the finally block can unsubscribe it, because
            // StageChanged is static and would otherwise outlive this test.
            Action<int> onStage = s => { stages.Add(s); circles.Add((FireStorm.Instance.Center, FireStorm.Instance.CurrentRadius)); };
            FireStorm.StageChanged += onStage;
            try
            {
                StartMatch(1, () =>
                {
                    Storm(90f, Stage(0.7f), Stage(0.4f), Stage(0.1f))();
                    Game.Set(Find<FireStorm>(), "centreDrift", 1f);
                });
                RunUntil(() => stages.Count == 3, 4f, "three stages");
                // This runs past the third stage event so the final asserts see the storm after
                // its last reveal and close.
                Run(0.5f);
            }
            finally
            {
                FireStorm.StageChanged -= onStage;
            }

            Assert.Equal(new[] { 1, 2, 3 }, stages);
            // Radii are fractions of the start radius, not of the previous circle: 0.7, 0.4 and
            // 0.1 of 90 give 63, 36 and 9. Rounding to three places absorbs float error.
            Assert.Equal(new[] { 63f, 36f, 9f }, circles.Select(c => (float)Math.Round(c.radius, 3)));
            var outer = (centre: Vector3.zero, radius: 90f);
            foreach (var inner in circles)
            {
                // A circle lies inside the previous one when the centre distance plus its radius
                // is no more than the outer radius. The first circle is compared against the
                // 90-unit circle at the origin, and centreDrift lets the centres move.
                Assert.True(Vector3.Distance(inner.centre, outer.centre) + inner.radius <= outer.radius + 0.001f);
                outer = inner;
            }
            Assert.False(FireStorm.Instance.NextCircleVisible);
            Assert.False(FireStorm.Instance.IsClosing);
        }

        [Fact]
        public void PlayerBelowTheLakeSurfaceDrowns()
        {
            StartMatch(1);
            var local = PlayerSize.Local;
            Teleport(local, new Vector3(150f, 0f, 0f));

            RunUntil(() => local.IsEliminated, 2f, "drowning");
            Assert.True(local.transform.position.y < Find<WaterHazard>().SurfaceY);
            Assert.Contains("ELIMINATED", Screen());
        }

        [Fact]
        public void EatingAHitAndAStormStageEachPlayTheirSound()
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            // Audio cues are detected as "[audio]" lines on Console.Out, so output is captured
            // here and restored in finally for later tests.
            Console.SetOut(log);
            try
            {
                StartMatch(2, () =>
                {
                    Storm(90f, Stage(0.8f))();
                    var food = Find<FoodSpawner>();
                    // A single food item with a 100 s respawn keeps FoodPickup.All.Single() valid.
                    Game.Set(food, "targetCount", 1);
                    Game.Set(food, "spawnRadius", 1f);
                    Game.Set(food, "respawnInterval", 100f);
                });
                var local = PlayerSize.Local;
                var eater = local.GetComponent<NetworkCharacterController>();
                eater.Teleport(FoodPickup.All.Single().transform.position);
                RunUntil(() => log.ToString().Contains("[audio] eat"), 1f, "the eating sound");

                var camera = Find<ThirdPersonCamera>();
                Vector3 ahead = Quaternion.Euler(0f, camera.Yaw, 0f) * Vector3.forward;
                // The bot is placed 6 units along the camera's yaw so that holding mouse0 hits it.
                Teleport(Bot(0), local.transform.position + ahead * 6f);
                Do("hold mouse0");
                RunUntil(() => log.ToString().Contains("[audio] hit"), 1f, "the hit sound");
                Do("release mouse0");

                // The 3 s allowance covers the calm and the reveal before the stage closes.
                RunUntil(() => log.ToString().Contains("[audio] stormClosing"), 3f, "the storm stage sound");
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }
}
