/*
 * Tests the bot AI in the match scene, opened directly. MatchWithOneBot builds the scene with no
 * drop and the BotDirector set to fill to two players after a tenth of a second, and lets each
 * test change other objects before they wake. It then waits for a bot, runs half a second more,
 * and returns that bot's PlayerSize. Each test teleports the bot, runs simulated frames, and
 * checks one behaviour: shooting an enemy in range, heading for the storm's centre from outside
 * the ring, or walking to food and eating it.
 */
using System;
using System.Linq;
using DradeNor.Example;
using DradeNor.Gameplay;
using DradeNor.Networking;
using UnityEngine;
using Xunit;

namespace DradeNor.Tests
{
    public class BotBrainTests : GameTest
    {
        /// <summary>Opens the match scene on the ground with one bot from the BotDirector, and returns it.</summary>
        private static PlayerSize MatchWithOneBot(Action onBuilt)
        {
            OpenMatch(() =>
            {
                Game.Set(Find<GameLauncher>(), "dropHeight", 0f);
                // Two players counting the local one leaves room for one bot, which the Single
                // lookup below relies on.
                Game.Set(Find<BotDirector>(), "fillToPlayers", 2);
                Game.Set(Find<BotDirector>(), "spawnDelay", 0.1f);
                onBuilt();
            });
            RunUntil(() => FindAll<BotBrain>().Any(b => b.IsBot), 2f, "the bot");
            Run(0.5f);
            return FindAll<BotBrain>().Single(b => b.IsBot).GetComponent<PlayerSize>();
        }

        /// <summary>
        /// Measures horizontal distance only, so height never counts: (3, 7, 4) gives 5.
        /// </summary>
        private static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

        [Fact]
        public void BotWithEnergyShootsAndHitsAnEnemyInRange()
        {
            var bot = MatchWithOneBot(() => Game.Set(Find<MatchManager>(), "landingGrace", 1f));
            var me = PlayerSize.Local;
            bot.GetComponent<BotBrain>().SetSkill(BotBrain.Skill.Deadly);
            Teleport(bot, me.transform.position + new Vector3(0f, 0f, 8f));
            // Growing the target by 0.5 raises it to 1.5 from the start size of 1 that the food
            // tests check, so Size dropping below 1.5 below means a hit landed.
            bot.Grow(0.5f);
            me.Grow(0.5f);

            // The one-second landing grace is still running here, so the two-second wait below has
            // to cover its end before any hit can land.
            Assert.False(PlayerSize.CombatEnabled);

            RunUntil(() => me.Size < 1.5f, 2f, "a hit");
            Assert.Same(bot, me.LastAttacker);
            // A single hit costs energy but must not eliminate the target.
            Assert.False(me.IsEliminated);
        }

        [Fact]
        public void BotOutsideTheRingSprintsForTheCentre()
        {
            var bot = MatchWithOneBot(() => Game.Set(Find<FireStorm>(), "startRadius", 20f));
            var centre = FireStorm.Instance.Center;
            // Fifty units out along x puts the bot well outside the 20-unit ring set above.
            Teleport(bot, centre + new Vector3(50f, 0.1f, 0f));
            Run(1.5f);
            Vector3 to = bot.transform.position - centre;
            // Ending under 34 units from the centre after 1.5 s means it covered more than 16
            // units, at least about 10.7 units per second.
            Assert.True(Flat(to) < 34f, "sprinted inward: " + bot.transform.position);
            // The bot started at z = 0, so z staying under 2 shows it ran along the x axis
            // straight toward the centre.
            Assert.True(Mathf.Abs(to.z) < 2f, "straight at the centre: " + bot.transform.position);
        }

        [Fact]
        public void HungryBotWalksToFoodAndEatsIt()
        {
            var bot = MatchWithOneBot(() =>
            {
                Game.Set(Find<FoodSpawner>(), "targetCount", 1);
                // The long respawn interval keeps the single food from being replaced once it is
                // eaten.
                Game.Set(Find<FoodSpawner>(), "respawnInterval", 1000f);
            });
            var food = FoodPickup.All.Single();
            Vector3 at = food.transform.position;
            Teleport(bot, new Vector3(at.x + 10f, 0.1f, at.z));

            // Unity's equality makes a destroyed FoodPickup compare equal to null, so this waits
            // for the food to be consumed.
            RunUntil(() => food == null, 3f, "the bot to eat");
            Assert.True(bot.Size > bot.StartSize);
            Assert.True(Flat(bot.transform.position - at) < 2f);
        }
    }
}
