/*
 * Checks shooting: the energy cost, how many projectiles each weapon power fires, the held laser
 * beam, hitboxes that grow with size, bots hitting each other, and projectiles sparing their
 * owner. Energy parses the ENERGY readout from the screen text. Shots are fired by pressing
 * mouse0. Handlers on the static PlayerShooter events are removed in finally blocks so they do not
 * outlive their test.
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
    public class ShootingTests : PlayTest
    {
        /// <summary>
        /// Reads the current value before the slash; int.Parse throws if the readout is not on
        /// screen.
        /// </summary>
        private static int Energy() => int.Parse(Regex.Match(Screen(), @"ENERGY\s+(\d+) /").Groups[1].Value);

        [Fact]
        public void ShotCostsEnergyAndShrinksTargetDeniedWhenEmpty()
        {
            PlayerSize me = EnterMatch();
            PlayerSize target = SpawnBody(0.5f);
            Place(target, Ahead(8f));
            int denied = 0;
            System.Action onDenied = () => denied++;
            PlayerShooter.ShotDenied += onDenied;
            try
            {
                // At starting size the shot is refused: ShotDenied fires once and no projectile
                // exists.
                Run(0.1f);
                Do("press mouse0");
                Assert.Equal(1, denied);
                Assert.Empty(FindAll<Projectile>());
                Run(0.4f);

                // Growing by 0.2 gives 10 energy, so one point matches the 0.02 size a plain shot
                // costs. One shot takes size from 1.2 to 1.18 and energy from 10 to 9. The hit
                // takes the target from 1.5 to 1.4.
                me.Grow(0.2f);
                Run(0.1f);
                Assert.Equal(10, Energy());
                Do("press mouse0");
                Assert.Equal(1.18f, me.Size, 3);
                Assert.Equal(9, Energy());
                RunUntil(() => target.Size < 1.5f, 1f, "the hit");
                Assert.Equal(1.4f, target.Size, 3);
                // The target records the shooter as LastAttacker, and denied still being 1 shows
                // the second shot was allowed.
                Assert.Same(me, target.LastAttacker);
                Assert.Equal(1, denied);
            }
            finally
            {
                PlayerShooter.ShotDenied -= onDenied;
            }
        }

        [Fact]
        public void EachWeaponPowerFiresItsProjectilesAtItsCost()
        {
            PlayerSize me = EnterLobby();
            var powers = me.GetComponent<PlayerPowerups>();
            me.Grow(2f);
            // Each row gives the power, how many projectiles one press spawns, and the size it
            // costs. DoubleCannon's 0.128 is 1.6 times Cannon's 0.08.
            foreach (var (power, shots, cost) in new (PowerType, int, float)[]
            {
                (PowerType.None, 1, 0.02f), (PowerType.DoubleShot, 2, 0.02f), (PowerType.TripleShot, 3, 0.02f),
                (PowerType.QuadShot, 4, 0.02f), (PowerType.Cannon, 1, 0.08f), (PowerType.DoubleCannon, 2, 0.128f),
                (PowerType.Laser, 1, 0.02f),
            })
            {
                powers.Apply(power);
                Run(0.3f);
                var before = FindAll<Projectile>();
                float size = me.Size;
                Do("press mouse0");
                // New projectiles are those missing from the snapshot taken before the press.
                Assert.Equal(shots, FindAll<Projectile>().Count(p => !before.Contains(p)));
                Assert.Equal(size - cost, me.Size, 4);
                // Cannon shots must carry the power's colour as the first colour key of their
                // trail.
                if (power is PowerType.Cannon or PowerType.DoubleCannon)
                {
                    Assert.All(FindAll<Projectile>().Where(p => !before.Contains(p)), p => Assert.Equal(Powers.ColorOf(power),
                        p.GetComponentInChildren<TrailRenderer>().colorGradient.colorKeys[0].color));
                }
            }
        }

        [Fact]
        public void HeldLaserBecomesABeamThatBurnsEnergyEachTick()
        {
            PlayerSize me = EnterLobby();
            me.GetComponent<PlayerPowerups>().Apply(PowerType.Laser);
            me.Grow(1f);
            Run(0.1f);
            int beams = 0;
            System.Action<Vector3, Vector3, bool> onBeam = (from, to, hit) => beams++;
            PlayerShooter.LaserBeam += onBeam;
            try
            {
                Do("hold mouse0");
                Run(0.5f);
                int projectiles = FindAll<Projectile>().Length;
                float size = me.Size;
                int beamsBefore = beams;
                Run(0.5f);
                // Over 0.5 s the beam event fires 30 times, one per tick at 60 a second. Each tick
                // costs 0.12 / 60 size, so 0.06 in all.
                Assert.Equal(30, beams - beamsBefore);
                Assert.Equal(size - 30 * 0.12f / 60f, me.Size, 4);
                // No new projectiles appear while the beam is held.
                Assert.True(FindAll<Projectile>().Length <= projectiles);
            }
            finally
            {
                PlayerShooter.LaserBeam -= onBeam;
            }
        }

        [Fact]
        public void BiggerPlayerIsHitFartherFromItsCentre()
        {
            PlayerSize me = EnterLobby();
            Transform t = me.transform;
            // The ray starts 1 unit right, 1 up and 6 behind the player and runs along its
            // forward, passing 1 unit beside its centre. At starting size it misses; after
            // Grow(2f) it hits 4 to 6 units out, before reaching the centre at 6.
            Vector3 origin = t.position + t.right * 1f + Vector3.up - t.forward * 6f;

            bool HitsMe(out float distance)
            {
                // Queries Fusion's lag-compensated hitboxes on all layers (~0).
                Runner.LagCompensation.Raycast(origin, t.forward, 20f, PlayerRef.None, out LagCompensatedHit hit,
                    ~0, HitOptions.IgnoreInputAuthority);
                distance = hit.Distance;
                return hit.Hitbox != null && hit.Hitbox.GetComponentInParent<PlayerSize>() == me;
            }

            Assert.False(HitsMe(out _));
            me.Grow(2f);
            Run(0.05f);
            Assert.True(HitsMe(out float distance));
            Assert.InRange(distance, 4f, 6f);
        }

        [Fact]
        public void ABotsProjectileHitsAndShrinksAnotherBot()
        {
            EnterMatch(bots: 2);
            var bots = PlayerSize.All.Where(p => p != PlayerSize.Local).ToArray();
            // The bots are moved 6 units apart and grown, since the denied-shot test shows a
            // starting-size player cannot fire. The test passes once either bot records the other
            // as its LastAttacker within 3 s.
            Teleport(bots[0], new Vector3(-40f, 0f, 0f));
            Teleport(bots[1], new Vector3(-40f, 0f, 6f));
            bots[0].Grow(0.5f);
            bots[1].Grow(0.5f);

            RunUntil(() => bots[0].LastAttacker == bots[1] || bots[1].LastAttacker == bots[0], 3f, "a bot hitting a bot");
            Assert.True(bots.Min(b => b.Size) < 1.5f);
        }

        [Fact]
        public void OwnProjectileNeverHitsItsShooter()
        {
            PlayerSize me = EnterMatch();
            me.Grow(0.5f);
            Vector3 chest = me.transform.position + Vector3.up;
            Vector3 from = chest + me.transform.forward * 3f;
            // Spawns a projectile 3 units ahead, aimed back at the chest, with the local player as
            // input authority and Owner. After 0.3 s size must still be 1.5 and no attacker set.
            Runner.Spawn(Game.Prefabs.Projectile.GetComponent<NetworkObject>(), from, Quaternion.identity, me.Object.InputAuthority,
                (runner, shot) =>
                {
                    var projectile = shot.GetComponent<Projectile>();
                    projectile.Initialize(chest - from, me.Object.InputAuthority);
                    projectile.Owner = me;
                });
            Run(0.3f);
            Assert.Equal(1.5f, me.Size, 4);
            Assert.Null(me.LastAttacker);
        }
    }
}
