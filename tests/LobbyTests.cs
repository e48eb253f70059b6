/*
 * Tests the lobby: the hosted session, where the local character spawns, how bots fill the room
 * and step aside, and the start countdown. EnterLobby boots, waits past the splash's
 * quarter-second key window, presses space and clicks PLAY. It then waits for both the Lobby scene
 * and a local character. Its callback runs only when the Lobby scene is built, before that scene's
 * objects wake. FillingLobby passes the fill target, the arrival gap and the minimum player count
 * into the BotDirector and LobbyController. Bots counts only bots that are not eliminated, and the
 * room-size checks depend on that.
 */
using System;
using System.Linq;
using DradeNor.Example;
using DradeNor.Gameplay;
using DradeNor.Networking;
using Fusion;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace DradeNor.Tests
{
    public class LobbyTests : GameTest
    {
        /// <summary>Boots, leaves the splash, clicks PLAY and waits for the lobby's local character.</summary>
        private static void EnterLobby(Action onLobbyBuilt = null)
        {
            Boot(scene =>
            {
                // The boot callback fires for every scene built, so this name check keeps the
                // changes to the lobby.
                if (scene == "Lobby") onLobbyBuilt?.Invoke();
            });
            // A key pressed before a quarter second is ignored by the splash, as the menu tests
            // show.
            Run(0.3f);
            Do("press space", "click PLAY");
            RunUntil(() => SceneManager.GetActiveScene().name == "Lobby" && PlayerSize.Local != null, 6f, "the lobby's character");
            Run(0.1f);
        }

        /// <summary>The lobby, its director filling it to <paramref name="fillTo"/> with bots arriving <paramref name="gap"/> seconds apart.</summary>
        private static void FillingLobby(int fillTo, Vector2 gap, int minPlayers)
        {
            EnterLobby(() =>
            {
                var director = Find<BotDirector>();
                Game.Set(director, "fillToPlayers", fillTo);
                Game.Set(director, "spawnDelay", 0.1f);
                Game.Set(director, "arrivalGap", gap);
                Game.Set(Find<LobbyController>(), "minPlayers", minPlayers);
            });
        }

        private static BotBrain[] Bots() => FindAll<BotBrain>().Where(b => b.IsBot && !b.GetComponent<PlayerSize>().IsEliminated).ToArray();

        [Fact]
        public void LobbyHostsSessionAndSpawnsLocalAtSpawnPoint()
        {
            EnterLobby();

            var runner = Find<NetworkRunner>();
            // The lobby's runner has to be running as the server.
            Assert.True(runner.IsRunning && runner.IsServer);
            var pad = SpawnPoint.All.First(p => p.name == "Spawn Point 00");
            Vector3 off = PlayerSize.Local.transform.position - pad.SpawnPosition;
            Assert.True(off.magnitude < 0.2f, "at its pad: " + PlayerSize.Local.transform.position);
            string screen = Screen();
            Assert.Contains("WAITING FOR PLAYERS", screen);
            // The screen should show a room of one out of 20 slots.
            Assert.Contains("1 / 20", screen);
            Assert.DoesNotContain("ENTERING LOBBY", screen);
            // No SceneLoader should be left once the lobby has finished loading.
            Assert.Null(Find<DradeNor.UI.SceneLoader>());
        }

        [Fact]
        public void WithoutSpawnPointsLocalSpawnsOnFallbackRing()
        {
            EnterLobby(() =>
            {
                // Disabling every pad before the scene wakes leaves no spawn point to use, so the
                // fallback ring is taken.
                foreach (var p in FindAll<SpawnPoint>()) p.gameObject.SetActive(false);
            });

            Vector3 p = PlayerSize.Local.transform.position;
            // The fallback ring has a horizontal radius of 6, to two decimal places.
            Assert.Equal(6f, new Vector2(p.x, p.z).magnitude, 2);
            Assert.True(p.y > 0.5f, "the ring lifts players off the ground: " + p);
        }

        [Fact]
        public void SpawnPointsAreDealtRoundRobin()
        {
            // Delaying the director's bots keeps them from taking pads before the spawns below.
            EnterLobby(() => Game.Set(Find<BotDirector>(), "spawnDelay", 1000f));
            var launcher = Find<GameLauncher>();

            var third = launcher.SpawnBot(3);
            var eleventh = launcher.SpawnBot(11);

            var pad = SpawnPoint.All.First(p => p.name == "Spawn Point 03");
            Assert.Equal(pad.SpawnPosition, third.transform.position);
            // Index 11 lands on the same pad as index 3, so bot indices wrap around the set of
            // pads.
            Assert.Equal(pad.SpawnPosition, eleventh.transform.position);
        }

        [Fact]
        public void BotsFillTheRoomAndPlayThemselves()
        {
            // A minimum of 10 players keeps the countdown from starting, so the room stays open
            // while it fills to 4.
            FillingLobby(4, new Vector2(0.1f, 0.2f), 10);

            RunUntil(() => Screen().Contains("4 / 20"), 3f, "the room to fill");
            Run(1f);
            Assert.Contains("4 / 20", Screen());
            // After another full second the room is still at 4, so the director stops at its
            // target: three bots plus the local player.
            Assert.Equal(3, Bots().Length);

            var bot = Bots()[0];
            string name = bot.GetComponent<PlayerVoiceIdentity>().DisplayName.ToString();
            Assert.False(string.IsNullOrEmpty(name));
            Assert.Contains(name, Screen());
            // Bots have no player input authority; they are driven without a client's input.
            Assert.Equal(PlayerRef.None, bot.Object.InputAuthority);
            Vector3 before = bot.transform.position;
            Run(1f);
            Assert.True(Vector3.Distance(before, bot.transform.position) > 1f, "the bot walks on its own");
        }

        [Fact]
        public void BotsMakeRoomWhenOthersArrive()
        {
            FillingLobby(4, new Vector2(0.1f, 0.2f), 10);
            RunUntil(() => Bots().Length == 3, 3f, "three bots");

            var launcher = Find<GameLauncher>();
            launcher.SpawnBot(20);
            launcher.SpawnBot(21);
            Run(0.2f);

            // Each of the two new arrivals displaces a bot, so the room stays at 4 with one bot
            // left.
            Assert.Single(Bots());
            Assert.Contains("4 / 20", Screen());
        }

        [Fact]
        public void CountdownStartsTheMatchWithTheSessionClosed()
        {
            EnterLobby(() =>
            {
                // A minimum of one lets the lone local player start the two-second countdown right
                // away.
                Game.Set(Find<LobbyController>(), "minPlayers", 1);
                Game.Set(Find<LobbyController>(), "countdownSeconds", 2f);
            });
            var local = PlayerSize.Local;

            Assert.Contains("STARTING IN 2", Screen());
            RunUntil(() => Screen().Contains("STARTING IN 1"), 1.5f, "the countdown");
            RunUntil(() => SceneManager.GetActiveScene().name == "GameScene", 3f, "the match");
            Run(0.2f);

            Assert.False(Find<NetworkRunner>().SessionInfo.IsOpen);
            Assert.True(local != null);
            // The local character is the same object before and after the match loads.
            Assert.Same(local, PlayerSize.Local);
            // Exactly one character in the match is owned by a real player: the local one.
            Assert.Single(FindAll<PlayerSize>(), p => p.Object.InputAuthority.IsRealPlayer);
        }

        [Fact]
        public void MatchSpawnsAPlayerWhoArrivesWithoutACharacter()
        {
            EnterLobby();
            var runner = Find<NetworkRunner>();
            // The local character is removed before the runner loads the match, so the match must
            // spawn a new one.
            runner.Despawn(PlayerSize.Local.Object);
            runner.LoadScene("GameScene");
            RunUntil(() => PlayerSize.Local != null, 7f, "a character in the match");
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void CountdownResetsWhenTheRoomDropsBelowMinimum()
        {
            // A 100-second arrival gap lets only the first bot arrive, which is just enough to
            // meet the minimum of 2.
            FillingLobby(2, new Vector2(100f, 100f), 2);
            RunUntil(() => Screen().Contains("STARTING IN"), 2f, "the countdown");

            var bot = Bots()[0];
            // Despawning that bot drops the room below the minimum, which should cancel the
            // countdown.
            bot.Runner.Despawn(bot.Object);
            Run(0.1f);

            string screen = Screen();
            Assert.DoesNotContain("STARTING IN", screen);
            Assert.Contains("WAITING FOR PLAYERS", screen);
            Assert.Contains("1 / 20", screen);
        }

        [Fact]
        public void CountdownIsForcedAfterTheWait()
        {
            EnterLobby(() =>
            {
                Game.Set(Find<BotDirector>(), "spawnDelay", 1000f);
                // With bots held off, only the one-second force timer can start the countdown.
                Game.Set(Find<LobbyController>(), "forceStartSeconds", 1f);
            });

            Assert.DoesNotContain("STARTING IN", Screen());
            RunUntil(() => Screen().Contains("STARTING IN"), 1.5f, "the forced countdown");
            Assert.Contains("1 / 20", Screen());
            Assert.Contains("MATCH STARTING", Screen());
        }
    }
}
