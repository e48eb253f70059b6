/*
 * MatchTest starts the match scene directly with no drop, a 0.1-second grace and no food. The
 * BotDirector fills to the requested player count after 0.05 s. It waits up to three seconds for
 * the local character, the full player count and combat being enabled. Bot(n) picks the nth player
 * other than the local one, and NameOf reads a display name. MatchTests uses these to check the
 * end screen and placings, spectating, leaving while hosting, nameplates, rank and winner events,
 * solo matches and the kill feed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DradeNor.Example;
using DradeNor.Gameplay;
using DradeNor.Networking;
using DradeNor.UI;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DradeNor.Tests
{
    /// <summary>GameScene started directly (its launcher opens the session): no drop, a short landing grace, no food (so bots cannot shoot).</summary>
    public abstract class MatchTest : GameTest
    {
        protected static void StartMatch(int players, Action configure = null)
        {
            OpenMatch(() =>
            {
                Game.Set(Find<GameLauncher>(), "dropHeight", 0f);
                Game.Set(Find<MatchManager>(), "landingGrace", 0.1f);
                Game.Set(Find<BotDirector>(), "fillToPlayers", players);
                Game.Set(Find<BotDirector>(), "spawnDelay", 0.05f);
                Game.Set(Find<FoodSpawner>(), "targetCount", 0);
                configure?.Invoke();
            });
            // All three conditions must hold together, so tests begin with every player present
            // and combat open.
            RunUntil(() => PlayerSize.Local != null && PlayerSize.All.Count == players && PlayerSize.CombatEnabled,
                3f, players + " players ready to fight");
        }

        /// <summary>
        /// ElementAt throws if there are n or fewer players besides the local one.
        /// </summary>
        protected static PlayerSize Bot(int n) => PlayerSize.All.Where(p => p != PlayerSize.Local).ElementAt(n);

        protected static string NameOf(PlayerSize p) => p.GetComponent<PlayerVoiceIdentity>().DisplayName.ToString();
    }

    public class MatchTests : MatchTest
    {
        [Fact]
        public void BotEliminationLeavesEndScreenClosedButOwnShowsPlace()
        {
            StartMatch(4);

            // Passing the local player as the attacker credits the elimination to it.
            Bot(0).Shrink(5f, PlayerSize.Local);
            Run(0.5f);
            Assert.True(Bot(0).IsEliminated);
            Assert.False(MatchEndScreen.IsOpen);
            Assert.DoesNotContain("ELIMINATED", Screen());

            PlayerSize.Local.Kill();
            Run(0.1f);
            Assert.True(MatchEndScreen.IsOpen);
            Assert.Contains("ELIMINATED", Screen());
            // One of four is already out, so the local player is the next out and places third.
            Assert.Contains("YOU PLACED #3 OF 4", Screen());
        }

        [Fact]
        public void SpectateWatchesAnotherPlayerAndSpaceMovesOn()
        {
            StartMatch(4);
            PlayerSize.Local.Kill();
            Run(0.1f);

            Do("click SPECTATE");
            string first = Watching();
            // The watched name is matched against the other players' names in upper case, as the
            // screen shows them.
            Assert.Contains(first, PlayerSize.All.Where(p => p != PlayerSize.Local).Select(p => NameOf(p).ToUpperInvariant()));
            Assert.False(MatchEndScreen.IsOpen);

            Do("press space");
            Assert.NotEqual(first, Watching());
        }

        [Fact]
        public void FindNewMatchWarnsOnceWhileHosting()
        {
            StartMatch(3);
            PlayerSize.Local.Kill();
            Run(0.1f);

            // While hosting, the first click only warns and the player stays in the match.
            Do("click FIND NEW MATCH");
            Run(0.5f);
            Assert.Contains("YOU ARE HOSTING", Screen());
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);

            var session = Find<NetworkRunner>();
            Do("click FIND NEW MATCH");
            RunUntil(() => SceneManager.GetActiveScene().name != "GameScene", 5f, "leaving the match");
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            // Unity's equality makes the destroyed runner compare equal to null once the session
            // is left.
            Assert.True(session == null, "the match's session is left");
        }

        [Fact]
        public void FindNewMatchAfterTheMatchIsDecidedGoesStraightToLobby()
        {
            StartMatch(2);
            // With two players, eliminating the only bot decides the match in the local player's
            // favour.
            Bot(0).Shrink(5f, PlayerSize.Local);
            RunUntil(() => Screen().Contains("YOU WIN"), 4f, "the win screen");

            Do("click FIND NEW MATCH");
            Assert.DoesNotContain("YOU ARE HOSTING", Screen());
            RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 5f, "the lobby");
        }

        [Fact]
        public void BotNameShowsOverItsHeadButNotOwnName()
        {
            StartMatch(2);
            RunUntil(() => NameOf(PlayerSize.Local).Length > 0, 3f, "the local player's name");
            Run(0.1f);

            // Keeps only the text after the last [world] marker, so menu and HUD text are not
            // searched.
            string world = Screen().Split("[world]").Last();
            Assert.Contains(NameOf(Bot(0)) + "   <Player(Clone)/Nameplate>", world);
            Assert.DoesNotContain(NameOf(PlayerSize.Local), world);
        }

        [Fact]
        public void RanksCountDownAndTheLastOneStandingWins()
        {
            var ranks = new List<int>();
            var winners = new List<PlayerRef>();
            // These handlers collect each elimination rank and each winner from static events; the
            // finally block removes them so later tests do not feed these lists.
            Action<PlayerSize, int> onRank = (p, rank) => ranks.Add(rank);
            Action<PlayerRef> onEnd = w => winners.Add(w);
            MatchManager.PlayerEliminated += onRank;
            MatchManager.MatchEnded += onEnd;
            try
            {
                StartMatch(3);
                Bot(0).Kill();
                Run(0.1f);
                Assert.False(MatchManager.Instance.MatchOver);

                Bot(1).Shrink(5f, PlayerSize.Local);
                Run(0.1f);
                // The first player out gets rank 3 of 3 and the second gets 2; the match then ends
                // with the local player as the only winner.
                Assert.Equal(new[] { 3, 2 }, ranks);
                Assert.Equal(new[] { PlayerSize.Local.Object.InputAuthority }, winners);
                Assert.True(MatchManager.Instance.MatchOver);
                // Only the shrink that named the local player as attacker counts as a kill; the
                // plain Kill call does not.
                Assert.Equal(1, PlayerSize.Local.Kills);
            }
            finally
            {
                MatchManager.PlayerEliminated -= onRank;
                MatchManager.MatchEnded -= onEnd;
            }
        }

        [Fact]
        public void SoloMatchDeclaresNoWinner()
        {
            StartMatch(1);
            PlayerSize.Local.Kill();
            Run(0.5f);

            Assert.False(MatchManager.Instance.MatchOver);
            // A solo player is still placed #1 of 1, but the match is never declared over.
            Assert.Contains("YOU PLACED #1 OF 1", Screen());
            Assert.DoesNotContain("MATCH OVER", Screen());
        }

        [Fact]
        public void KillFeedDropsTheNameTag()
        {
            StartMatch(3);
            // Waits until the full display name carries its # tag; the short name must not.
            RunUntil(() => NameOf(PlayerSize.Local).Contains('#'), 3f, "the local player's tagged name");
            string shortName = PlayerProfile.ShortName;
            Assert.DoesNotContain("#", shortName);

            Bot(0).Shrink(5f, PlayerSize.Local);
            Run(0.1f);
            Assert.Contains("You eliminated " + NameOf(Bot(0)), Screen());

            PlayerSize.Local.Kill();
            Run(0.1f);
            // The feed names the local player by its short name, and the tagged name appears
            // nowhere on screen.
            Assert.Contains(shortName + " was knocked out", Screen());
            Assert.DoesNotContain(NameOf(PlayerSize.Local), Screen());
        }

        private static string Watching()
        {
            // Captures the first run of non-space characters after WATCHING.
            Match m = Regex.Match(Screen(), @"WATCHING (\S+)");
            Assert.True(m.Success, Screen());
            return m.Groups[1].Value;
        }
    }
}
