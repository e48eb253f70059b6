/*
 * Tests the boot splash and the main menu: splash timing and skipping, the menu title, the PLAY
 * flow, quitting, panel toggling, keyboard navigation, the decoration's motion, and the notes
 * panels. Menu boots, waits past the quarter-second key window, presses space and waits until
 * BootSplash is gone. Most tests build on that helper. The splash tests instead measure from a
 * fresh boot, using the studio title's presence on screen as the sign that the splash is showing.
 */
using System.Linq;
using DradeNor.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace DradeNor.Tests
{
    public class MenuTests : GameTest
    {
        /// <summary>
        /// The studio title shown on the splash card.
        /// </summary>
        private const string Studio = "EMBERLIGHT GAMES";

        /// <summary>Boots and skips the splash with a key, leaving the main menu showing.</summary>
        internal static void Menu()
        {
            Boot();
            Run(0.3f);
            Do("press space");
            RunUntil(() => Find<BootSplash>() == null, 1f, "the splash to leave");
        }

        [Fact]
        public void SplashShowsTitleCardThenLeavesAtItsTime()
        {
            Boot();
            Run(0.5f);
            Assert.Contains(Studio, Screen());
            Assert.NotNull(Find<BootSplash>());

            // The card is still up at 2.4 s after boot.
            Run(1.9f);
            Assert.Contains(Studio, Screen());

            // By 2.7 s the card and its BootSplash object are both gone.
            Run(0.3f);
            Assert.DoesNotContain(Studio, Screen());
            Assert.Null(Find<BootSplash>());
        }

        [Fact]
        public void KeyAfterQuarterSecondSkipsSplash()
        {
            Boot();
            Run(0.3f);
            // A key at 0.3 s, past the quarter-second window, skips the card within 0.6 s.
            Do("press space");
            Run(0.6f);
            Assert.DoesNotContain(Studio, Screen());
            Assert.Null(Find<BootSplash>());
        }

        [Fact]
        public void KeyBeforeQuarterSecondIsIgnored()
        {
            Boot();
            Run(0.1f);
            // A key at 0.1 s falls inside the ignored window, so the card is still up at 0.9 s.
            Do("press space");
            Run(0.8f);
            Assert.Contains(Studio, Screen());
        }

        [Fact]
        public void MenuShowsTitleNameAndVersion()
        {
            Menu();
            string screen = Screen();
            Assert.Contains("DRADENOR", screen);
            Assert.Contains("ONLINE", screen);
            Assert.Contains("ALPHA", screen);
            // The menu shows the profile's short name in upper case.
            Assert.Contains(DradeNor.Networking.PlayerProfile.ShortName.ToUpperInvariant(), screen);
        }

        [Fact]
        public void PlayLoadsLobbyBehindFindingAMatch()
        {
            Menu();
            Do("click PLAY");
            // The loading overlay appears at once while MainMenu is still the active scene; the
            // Lobby becomes active later.
            Assert.Contains("FINDING A MATCH", Screen());
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 3f, "the Lobby");
        }

        [Fact]
        public void HidingTheOverlayMidLoadStillActivatesTheScene()
        {
            Menu();
            SceneLoader.ShowOverlay("ENTERING LOBBY");
            SceneLoader.Load("Lobby", "FINDING A MATCH");
            Run(0.5f);
            // Hiding the overlay halfway through the load must not stop the Lobby from becoming
            // active.
            SceneLoader.HideOverlay();
            RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 3f, "the Lobby");
        }

        [Fact]
        public void QuitEndsTheLoop()
        {
            Menu();
            Do("click QUIT");
            // The loop records a quit request instead of ending the process, so the test can read
            // the flag.
            Assert.True(EngineLoop.QuitRequested);
        }

        [Fact]
        public void OpeningProfileClosesSettings()
        {
            Menu();
            Do("click SETTINGS");
            Assert.Contains("VOLUME", Screen());
            Do("click PROFILE");
            string screen = Screen();
            Assert.Contains("DISPLAY NAME", screen);
            // Opening the profile panel closes settings, so only one panel is shown at a time.
            Assert.DoesNotContain("VOLUME", screen);
        }

        [Fact]
        public void SettingsButtonTogglesItsPanelClosed()
        {
            Menu();
            // A second click on the same button closes the panel again.
            Do("click SETTINGS", "click SETTINGS");
            Assert.DoesNotContain("VOLUME", Screen());
        }

        [Fact]
        public void DownMovesFrameAndEnterClicks()
        {
            Menu();
            Run(0.1f);
            // Single throws unless exactly one Selection Frame exists.
            RectTransform frame = FindAll<RectTransform>().Single(r => r.name == "Selection Frame");
            Assert.Equal("PLAY", EventSystem.current.currentSelectedGameObject.name);

            Do("press down");
            var settings = FindAll<Button>().Single(b => b.name == "SETTINGS").GetComponent<RectTransform>();
            Assert.Equal("SETTINGS", EventSystem.current.currentSelectedGameObject.name);
            // The frame moves to the selected button: same parent, same anchored position, and
            // wider than the button so it surrounds it.
            Assert.Same(settings.parent, frame.parent);
            Assert.Equal(settings.anchoredPosition, frame.anchoredPosition);
            Assert.True(frame.sizeDelta.x > settings.sizeDelta.x);

            Do("press enter");
            Assert.Contains("VOLUME", Screen());
        }

        [Fact]
        public void DecorationTurnsAndBobs()
        {
            Menu();
            MenuSpin rune = FindAll<MenuSpin>().Single(s => s.name == "Rune Symbol");
            Quaternion turned = rune.transform.rotation;
            Vector3 at = rune.transform.position;

            Run(0.5f);
            // Half a second of turning gives about 9 degrees, which is 18 degrees per second.
            Assert.InRange(Quaternion.Angle(turned, rune.transform.rotation), 8.5f, 9.5f);
            // The bob is recomputed from the current time: a 0.5 Hz sine of amplitude 0.12 around
            // a height of 1.6. At Time.time 0.5 the sine is 1, giving 1.72.
            float bob = Mathf.Sin(Time.time * 0.5f * Mathf.PI * 2f) * 0.12f;
            Assert.Equal(1.6f + bob, rune.transform.position.y, 3);
            Assert.NotEqual(at.y, rune.transform.position.y);
            // The bob is vertical only, so x does not change.
            Assert.Equal(at.x, rune.transform.position.x);
        }

        [Fact]
        public void UpdatesPanelOpensWithNotesAndCloses()
        {
            Menu();
            Do("click UPDATES");
            string screen = Screen();
            Assert.Contains("WHAT'S NEW", screen);
            // The update notes should include the advice to set QUALITY to LOW.
            Assert.Contains("Set QUALITY to LOW in settings.", screen);
            Do("click CLOSE");
            Assert.DoesNotContain("WHAT'S NEW", Screen());
        }

        [Fact]
        public void CreatorNotesPanelOpensWithArticleAndCloses()
        {
            Menu();
            Do("click CREATOR NOTES");
            string screen = Screen();
            Assert.Contains("Thank you for playing DradeNor.", screen);
            Assert.Contains("hello@studio.example", screen);
            Do("click CLOSE");
            // Closing the panel removes the article text from the screen.
            Assert.DoesNotContain("Thank you for playing DradeNor.", Screen());
        }
    }
}
