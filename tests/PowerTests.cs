/*
 * Checks power-up orbs and the rules of PlayerPowerups. DropOrb spawns an orb through the runner
 * with a chosen power, and SecondsShown reads the seconds printed under a power's name on screen.
 * The tests cover extra time from a second pickup, instant heal, one active power per category
 * with replacement, and the fixed category of every PowerType.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DradeNor.Example;
using DradeNor.Gameplay;
using Fusion;
using UnityEngine;
using Xunit;

namespace DradeNor.Tests
{
    public class PowerTests : PlayTest
    {
        private static PowerUpOrb DropOrb(PowerType power, Vector3 position)
        {
            // The power is set in the before-spawn callback, so the orb carries it from the moment
            // it is spawned.
            return Runner.Spawn(Game.Prefabs.PowerOrb.GetComponent<NetworkObject>(), position, Quaternion.identity, null,
                (runner, orb) => orb.GetComponent<PowerUpOrb>().PowerIndex = (byte)power).GetComponent<PowerUpOrb>();
        }

        /// <summary>
        /// Expects the power name on one line and a line of only digits after it; with no match the
        /// group value is empty and int.Parse throws.
        /// </summary>
        private static int SecondsShown(string power) =>
            int.Parse(Regex.Match(Screen(), $@"^\s*{power}\n\s*(\d+)$", RegexOptions.Multiline).Groups[1].Value);

        [Fact]
        public void WalkingIntoAnOrbShowsItsPowerAndASecondAddsTime()
        {
            PlayerSize me = EnterLobby();
            Transform t = me.transform;
            // Both orbs lie on the walking path, 3 and 8 units ahead. Each pickup is detected once
            // Unity's equality reports the destroyed orb as null.
            PowerUpOrb first = DropOrb(PowerType.Magnet, t.position + t.forward * 3f + Vector3.up * 1.2f);
            PowerUpOrb second = DropOrb(PowerType.Magnet, t.position + t.forward * 8f + Vector3.up * 1.2f);

            Do("hold w");
            RunUntil(() => first == null, 1f, "the first orb");
            Run(0.05f);
            Assert.Equal(30, SecondsShown("MAGNET"));
            RunUntil(() => second == null, 2f, "the second orb");
            Run(0.05f);
            // The first orb shows 30 seconds. The second adds 30 more, less the second or two
            // spent walking, so 58 to 60.
            Assert.InRange(SecondsShown("MAGNET"), 58, 60);
        }

        [Fact]
        public void HealIsInstantOnePowerPerCategoryANewOneReplaces()
        {
            PlayerSize me = EnterLobby();
            var powers = me.GetComponent<PlayerPowerups>();
            powers.Apply(PowerType.Heal);
            // Heal changes size at once and fills no category, so all four slots stay at their
            // default.
            Assert.Equal(1.6f, me.Size, 4);
            Assert.Equal(default, (powers.Weapon, powers.Movement, powers.Utility, powers.Mobility));
            foreach (var power in new[] { PowerType.DoubleShot, PowerType.SpeedUp, PowerType.Magnet, PowerType.Spring })
            {
                powers.Apply(power);
            }
            Run(1f);
            Assert.Equal((PowerType.DoubleShot, PowerType.SpeedUp, PowerType.Magnet, PowerType.Spring),
                (powers.Weapon, powers.Movement, powers.Utility, powers.Mobility));

            // Cannon replaces DoubleShot in the Weapon slot and ZeroG replaces Spring. Cannon's
            // timer starts fresh near 30 s, while SpeedUp, applied before the 1 s run, has about
            // 29 s left.
            powers.Apply(PowerType.Cannon);
            powers.Apply(PowerType.ZeroG);
            Assert.Equal(PowerType.Cannon, powers.Weapon);
            Assert.Equal(PowerType.ZeroG, powers.Mobility);
            Assert.False(powers.IsActive(PowerType.DoubleShot));
            Assert.InRange(powers.Remaining(PowerType.Cannon), 29.9f, 30.1f);
            Assert.InRange(powers.Remaining(PowerType.SpeedUp), 28.9f, 29.1f);
        }

        [Fact]
        public void EveryPowerBelongsToItsCategory()
        {
            var expected = new[]
            {
                PowerCategory.Instant, PowerCategory.Weapon, PowerCategory.Weapon, PowerCategory.Weapon, PowerCategory.Weapon,
                PowerCategory.Instant, PowerCategory.Movement, PowerCategory.Utility, PowerCategory.Weapon, PowerCategory.Weapon,
                PowerCategory.Movement, PowerCategory.Movement, PowerCategory.Mobility, PowerCategory.Mobility,
            };
            // Enum.GetValues returns values in ascending order, so expected needs one category for
            // each PowerType in that order; a new power needs a new entry here.
            Assert.Equal(expected, System.Enum.GetValues<PowerType>().Select(Powers.CategoryOf));
        }
    }
}
