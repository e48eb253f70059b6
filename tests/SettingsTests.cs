/*
 * Checks the settings rows. Each Left or Right click changes a value, shows it in the row's label,
 * stores it in PlayerPrefs under a wr. key and applies it to audio volume, URP render scale,
 * screen mode or voice. Restart forgets the sign-in and reopens the menu, so stored prefs are read
 * again. SaveBeforeBoot writes and saves prefs before the menu is first opened. The voice tests
 * first reach the Lobby and wait for the proximity voice to connect.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DradeNor.Gameplay;
using DradeNor.Networking;
using DradeNor.UI;
using TMPro;
using Unity.Services.Vivox;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using Xunit;

namespace DradeNor.Tests
{
    public class SettingsTests : GameTest
    {
        /// <summary>
        /// Matches a line holding only digits and FPS, wherever the counter appears in the screen
        /// text.
        /// </summary>
        private static readonly Regex Fps = new Regex(@"^\s*\d+ FPS$", RegexOptions.Multiline);

        /// <summary>
        /// Casts the active pipeline asset to URP, so this fails if a different pipeline is in use.
        /// </summary>
        private static float RenderScale => ((UniversalRenderPipelineAsset)GraphicsSettings.currentRenderPipeline).renderScale;

        /// <summary>The text of a settings row's value label on screen.</summary>
        private static string Value(string row) =>
            FindAll<TMP_Text>().Single(t => t.isActiveAndEnabled && t.name == row + " Value").text;

        private static void Settings()
        {
            MenuTests.Menu();
            Do("click SETTINGS");
        }

        /// <summary>A new start of the game on the same prefs file, as a fresh process would make it.</summary>
        private static void Restart()
        {
            ForgetSignIn();
            MenuTests.Menu();
        }

        internal static void LobbyWithVoice()
        {
            MenuTests.Menu();
            Do("click PLAY");
            RunUntil(() => SceneManager.GetActiveScene().name == "Lobby", 3f, "the Lobby");
            // The Lobby can load before voice connects, so voice gets its own wait of up to 5 s.
            RunUntil(() => VivoxProximityVoice.Instance != null && VivoxProximityVoice.Instance.IsConnected, 5f, "voice");
        }

        private static void SaveBeforeBoot(System.Action set)
        {
            set();
            PlayerPrefs.Save();
        }

        [Fact]
        public void VolumeStepIsShownSavedAndSurvivesRestart()
        {
            Settings();
            // One step right shows 90% and writes 0.9 to both the prefs and AudioListener. After
            // Restart the listener is already at 0.9 before the settings panel opens.
            Do("click VOLUME Right");
            Assert.Equal("90%", Value("VOLUME"));
            Assert.Equal(0.9f, PlayerPrefs.GetFloat("wr.volume"), 3);
            Assert.Equal(0.9f, AudioListener.volume, 3);

            Restart();
            Assert.Equal(0.9f, AudioListener.volume, 3);
            Do("click SETTINGS");
            Assert.Equal("90%", Value("VOLUME"));
        }

        [Fact]
        public void QualitySetsRenderScaleAndIsAppliedOnStart()
        {
            Settings();
            // The default quality gives a render scale of 0.85; one step left gives LOW at 0.65.
            Assert.Equal(0.85f, RenderScale, 3);
            Do("click QUALITY Left");
            Assert.Equal("LOW", Value("QUALITY"));
            Assert.Equal(0.65f, RenderScale, 3);

            Restart();
            Assert.Equal(0.65f, RenderScale, 3);
        }

        [Fact]
        public void QualityStepStopsAtHigh()
        {
            Settings();
            // Three steps right end at HIGH, stored as 2 with scale 1, so the value stops at the
            // top rather than wrapping round.
            Do("click QUALITY Right", "click QUALITY Right", "click QUALITY Right");
            Assert.Equal("HIGH", Value("QUALITY"));
            Assert.Equal(2, PlayerPrefs.GetInt("wr.quality"));
            Assert.Equal(1f, RenderScale, 3);
        }

        [Fact]
        public void StoredQualityOutOfRangeIsClamped()
        {
            // A stored 9 is clamped to HIGH when it is read.
            SaveBeforeBoot(() => PlayerPrefs.SetInt("wr.quality", 9));
            Settings();
            Assert.Equal("HIGH", Value("QUALITY"));
            Assert.Equal(1f, RenderScale, 3);
        }

        [Fact]
        public void SensitivityStopsAtThree()
        {
            // Two steps right from 2.95 must end at exactly 3.0.
            SaveBeforeBoot(() => PlayerPrefs.SetFloat("wr.sensitivity", 2.95f));
            Settings();
            Do("click SENSITIVITY Right", "click SENSITIVITY Right");
            Assert.Equal("3.0", Value("SENSITIVITY"));
            Assert.Equal(3f, SettingsPanel.Sensitivity, 3);
        }

        [Fact]
        public void FullscreenOffOpensThreeQuarterWindowAgainOnStart()
        {
            Settings();
            // Turning fullscreen off opens a 1440 by 810 window, and the windowed mode is still in
            // place after Restart.
            Do("click FULLSCREEN Right");
            Assert.Equal("OFF", Value("FULLSCREEN"));
            Assert.Equal(FullScreenMode.Windowed, UnityEngine.Screen.fullScreenMode);
            Assert.Equal((1440, 810), (UnityEngine.Screen.width, UnityEngine.Screen.height));

            Restart();
            Assert.Equal(FullScreenMode.Windowed, UnityEngine.Screen.fullScreenMode);
        }

        [Fact]
        public void VoiceTogglesMuteTheServiceOnceConnected()
        {
            LobbyWithVoice();
            Do("press escape");
            Assert.Equal("ON", Value("MY MICROPHONE"));
            Assert.Equal("ON", Value("HEAR OTHERS"));

            // The microphone and hear-others rows mute the service's input and output separately.
            Do("click MY MICROPHONE Right");
            Assert.Equal("MUTED", Value("MY MICROPHONE"));
            Assert.True(VivoxService.Instance.IsInputDeviceMuted);
            Assert.False(VivoxService.Instance.IsOutputDeviceMuted);

            Do("click HEAR OTHERS Left");
            Assert.Equal("MUTED", Value("HEAR OTHERS"));
            Assert.True(VivoxService.Instance.IsOutputDeviceMuted);

            Do("click MY MICROPHONE Left", "click HEAR OTHERS Right");
            Assert.Equal("ON", Value("MY MICROPHONE"));
            Assert.Equal("ON", Value("HEAR OTHERS"));
            Assert.False(VivoxService.Instance.IsInputDeviceMuted);
            Assert.False(VivoxService.Instance.IsOutputDeviceMuted);
        }

        [Fact]
        public void VoiceTogglesDoNothingWithoutVoice()
        {
            Settings();
            Do("click MY MICROPHONE Right");
            // Without a voice connection the row shows a dash and the click leaves the input
            // unmuted.
            Assert.Equal("—", Value("MY MICROPHONE"));
            Assert.False(VivoxService.Instance.IsInputDeviceMuted);
        }

        [Fact]
        public void FpsCounterShowsWhenOnAndStaysOnAfterRestart()
        {
            Settings();
            Run(0.6f);
            // The counter must still be absent after 0.6 s while the setting is off.
            Assert.DoesNotMatch(Fps, Screen());

            Do("click SHOW FPS Right");
            Assert.Equal("ON", Value("SHOW FPS"));
            Run(0.1f);
            Assert.Matches(Fps, Screen());

            Restart();
            // After Restart the label must appear within 1 s without opening the settings panel.
            RunUntil(() => Fps.IsMatch(Screen()), 1f, "the FPS label");
        }

        [Fact]
        public void VoiceIdentityCarriesProfileNameAndVoiceAccount()
        {
            LobbyWithVoice();
            var identity = PlayerSize.Local.GetComponent<PlayerVoiceIdentity>();
            // VoiceId starts empty and is filled in later; waits up to 3 s.
            RunUntil(() => identity.VoiceId.ToString().Length > 0, 3f, "the voice identity");

            // The networked identity must carry the full tagged DisplayName and a VoiceId equal to
            // both the Vivox signed-in id and the profile's PlayerId.
            Assert.StartsWith(PlayerProfile.ShortName + "#", PlayerProfile.DisplayName);
            Assert.Equal(PlayerProfile.DisplayName, identity.DisplayName.ToString());
            Assert.Equal(VivoxService.Instance.SignedInPlayerId, identity.VoiceId.ToString());
            Assert.Equal(PlayerProfile.PlayerId, identity.VoiceId.ToString());
        }
    }
}
