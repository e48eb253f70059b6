/*
 * Tests food and energy: eating food fills the energy bar, a hit scatters the victim's lost energy
 * as food, size has a floor of 1 and a cap of 3, and shots cannot spend below the start size. The
 * tests move existing food into place instead of spawning new food. They read the results from
 * size values and from the ENERGY line of the screen dump.
 */
using System.Linq;
using DradeNor.Gameplay;
using UnityEngine;
using Xunit;

namespace DradeNor.Tests
{
    public class FoodTests : PlayTest
    {
        /// <summary>
        /// Sorts every pickup by distance to the point and takes the closest; First throws if there
        /// is no food at all.
        /// </summary>
        private static FoodPickup Nearest(Vector3 point) =>
            FoodPickup.All.OrderBy(f => Vector3.Distance(f.transform.position, point)).First();

        [Fact]
        public void WalkingOverFoodRaisesTheEnergyBar()
        {
            PlayerSize me = EnterLobby();
            Assert.Matches(@"ENERGY\s+0 / 100", Screen());
            // A spot three units ahead of the player and half a unit up, on the path that holding
            // w walks.
            Vector3 spot = me.transform.position + me.transform.forward * 3f + Vector3.up * 0.5f;
            FoodPickup food = Nearest(spot);
            food.transform.position = spot;
            // The energy shown after eating should equal this tier's bullet value, checked against
            // the bar below.
            int bullets = food.Tier.bullets;

            Do("hold w");
            RunUntil(() => food == null, 1f, "the food eaten");
            // One extra short run lets the HUD redraw before the screen is read.
            Run(0.05f);
            Assert.Matches($@"ENERGY\s+{bullets} / 100", Screen());
        }

        [Fact]
        public void AHitScattersTheVictimsLostEnergyAsFood()
        {
            PlayerSize me = EnterMatch();
            PlayerSize victim = SpawnBody(0.5f);
            Place(victim, Ahead(8f));
            me.Grow(0.2f);
            Run(0.1f);
            // Taking a snapshot first lets the new drops be told apart from food that was already
            // lying there.
            var before = FoodPickup.All.ToArray();

            Do("hold mouse0");
            RunUntil(() => victim.Size < 1.5f, 1f, "the hit");
            var dropped = FoodPickup.All.Where(f => !before.Contains(f)).ToArray();
            // The test expects exactly two new pickups, each landing 5 to 8 units from the victim
            // horizontally.
            Assert.Equal(2, dropped.Length);
            foreach (var food in dropped)
            {
                Vector3 offset = food.transform.position - victim.transform.position;
                Assert.InRange(new Vector2(offset.x, offset.z).magnitude, 5f, 8f);
            }
        }

        [Fact]
        public void FallingToStartSizeSurvivesFallingBelowEliminates()
        {
            EnterMatch();
            PlayerSize body = SpawnBody(0.3f);
            // Shrinking by exactly what was grown brings the body back to size 1 without
            // eliminating it.
            body.Shrink(0.3f);
            Assert.False(body.IsEliminated);
            Assert.Equal(1f, body.Size, 4);
            // Going even 0.01 below the floor eliminates, while the reported size stays clamped at
            // 1.
            body.Shrink(0.01f);
            Assert.True(body.IsEliminated);
            Assert.Equal(1f, body.Size, 4);
        }

        [Fact]
        public void FoodStopsAtTheCapAndShotsNeverSpendBelowStartSize()
        {
            PlayerSize me = EnterLobby();
            // Grow returns true when the size changed; +10 is cut to the cap of 3, and a further
            // grow returns false.
            Assert.True(me.Grow(10f));
            Assert.Equal(3f, me.Size, 4);
            Assert.False(me.Grow(0.1f));
            FoodPickup food = Nearest(me.transform.position);
            food.transform.position = me.transform.position + Vector3.up * 0.5f;
            // A capped player standing on food leaves it uneaten, and the bar reads full.
            Run(0.2f);
            Assert.True(food != null);
            Assert.Matches(@"ENERGY\s+100 / 100", Screen());

            // A shot that would take size 3 below 1 is refused whole; 2.0 lands exactly on 1 and
            // is allowed; after that even 0.02 is refused.
            Assert.False(me.SpendForShot(2.5f));
            Assert.Equal(3f, me.Size, 4);
            Assert.True(me.SpendForShot(2f));
            Assert.Equal(1f, me.Size, 4);
            Assert.False(me.SpendForShot(0.02f));
            Assert.Equal(1f, me.Size, 4);
        }
    }
}
