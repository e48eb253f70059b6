/*
 * Exercises PlayerProfile both through the Profile Panel and by direct calls. Label reads the
 * single active text of a given name under the Profile Panel. ClickAndSettle clicks a button and
 * waits until the message stops ending in an ellipsis. Result runs the game until a profile task
 * finishes and returns its string, where null means success and any other text is the refusal
 * shown to the player. The first test takes a guest through renaming, creating an account, signing
 * out and signing back in; the rest check each refusal on its own.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DradeNor.Networking;
using TMPro;
using Unity.Services.Authentication;
using UnityEngine;
using Xunit;

namespace DradeNor.Tests
{
    public class ProfileTests : GameTest
    {
        private const string Password = "Crunchy7!";

        /// <summary>
        /// Single throws when no active label matches or when more than one does.
        /// </summary>
        private static string Label(string name) =>
            FindAll<TMP_Text>().Single(t => t.isActiveAndEnabled && t.name == name && t.transform.parent.name == "Profile Panel").text;

        private static string Status => Label("Status");

        private static string Message => Label("Message");

        private static void ClickAndSettle(string button)
        {
            Do("click " + button);
            // A message ending in an ellipsis counts as still in progress; waits up to 2 s for it
            // to change.
            RunUntil(() => !Message.EndsWith("…"), 2f, button);
        }

        private static string Result(Task<string> task)
        {
            // Runs game time until the task completes, at most 2 s, before reading Result, because
            // reading Result on an unfinished task would block.
            RunUntil(() => task.IsCompleted, 2f, "the profile call");
            return task.Result;
        }

        [Fact]
        public void ProfilePanelButtonsGiveTheirMessagesAndStatus()
        {
            MenuTests.Menu();
            Do("click PROFILE");
            // A guest's status shows a generated name made of a capital, lower-case letters and
            // two digits.
            Assert.Matches(new Regex(@"^Playing as [A-Z][a-z]+\d\d \(guest\)$"), Status);
            string profile = AuthenticationService.Instance.Profile;

            Do("type Name Sprout");
            ClickAndSettle("SAVE NAME");
            Assert.Equal("You are now Sprout.", Message);
            Assert.Equal("Playing as Sprout (guest)", Status);
            Assert.Contains("SPROUT", Screen());

            Do("type Username sprout", "type Password " + Password);
            ClickAndSettle("CREATE ACCOUNT");
            Assert.Equal("Account created. Your name follows you now.", Message);
            Assert.Equal("Signed in as Sprout", Status);

            ClickAndSettle("SIGN OUT");
            Assert.Equal("Signed out. You are a guest again.", Message);
            Assert.Matches(new Regex(@"^Playing as [A-Z][a-z]+\d\d \(guest\)$"), Status);
            Assert.DoesNotContain("SIGN OUT", Screen());
            // Signing out keeps the same authentication profile. The profile name gives a slot:
            // "default" is 0 and "instanceN" is N - 1. For example, "instance2" gives slot 1, and
            // the mutex name ending in 2 must not be open.
            Assert.Equal(profile, AuthenticationService.Instance.Profile);
            int slot = profile == "default" ? 0 : int.Parse(profile.Substring("instance".Length)) - 1;
            Assert.False(Mutex.TryOpenExisting("DradeNor.Instance." + (slot + 1), out _), "this copy claimed a second slot");

            Do("type Username sprout", "type Password " + Password);
            ClickAndSettle("SIGN IN");
            Assert.Equal("Welcome back, Sprout.", Message);
            Assert.Equal("Signed in as Sprout", Status);
            Assert.Contains("SIGN OUT", Screen());
        }

        [Fact]
        public void TwoLetterUsernameIsRefused()
        {
            MenuTests.Menu();
            // A two-letter username breaks the 3 to 20 rule, and no account is made.
            Assert.Equal("Username must be 3-20 characters.", Result(PlayerProfile.CreateAccount("ab", Password)));
            Assert.False(PlayerProfile.HasAccount);
        }

        [Fact]
        public void ShortPasswordIsRefused()
        {
            MenuTests.Menu();
            Assert.Equal("Password must be 8-30 characters.", Result(PlayerProfile.CreateAccount("sprout", "Ab1!")));
        }

        [Fact]
        public void PasswordWithoutEveryKindOfCharacterIsRefused()
        {
            MenuTests.Menu();
            // This password lacks only an upper-case letter.
            Assert.Equal("Password needs an upper case, a lower case, a number and a symbol.",
                Result(PlayerProfile.CreateAccount("sprout", "crunchy7!")));
            Assert.False(PlayerProfile.HasAccount);
        }

        [Fact]
        public void TakenUsernameIsRefused()
        {
            MenuTests.Menu();
            // The username check ignores case: after the lower-case name is created and signed
            // out, the upper-case form is refused as taken.
            Assert.Null(Result(PlayerProfile.CreateAccount("sprout", Password)));
            PlayerProfile.SignOut();
            Run(0.1f);
            Assert.False(PlayerProfile.HasAccount);
            Assert.Equal("That username is taken.", Result(PlayerProfile.CreateAccount("SPROUT", Password)));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            MenuTests.Menu();
            Assert.Null(Result(PlayerProfile.CreateAccount("sprout", Password)));
            // The password differs by one digit; after the failed sign-in no account is signed in.
            Assert.Equal("Wrong username or password.", Result(PlayerProfile.SignIn("sprout", "Crunchy8!")));
            Assert.False(PlayerProfile.HasAccount);
        }

        [Fact]
        public void NameShorterThanThreeAfterTrimmingIsRefused()
        {
            MenuTests.Menu();
            string before = PlayerProfile.DisplayName;
            // Trimming happens before the length check, so two letters inside spaces count as 2
            // characters, and the display name is left unchanged.
            Assert.Equal("Pick a name of at least 3 characters.", Result(PlayerProfile.SetName("  ab  ")));
            Assert.Equal(before, PlayerProfile.DisplayName);
        }

        [Fact]
        public void NameLongerThanTwentyIsRefused()
        {
            MenuTests.Menu();
            Assert.Equal("Names can be at most 20 characters.", Result(PlayerProfile.SetName(new string('a', 21))));
        }

        [Fact]
        public void SetNameTrimsAndShortNameDropsTheTag()
        {
            MenuTests.Menu();
            // Saving trims the name and adds # with four digits to form DisplayName, which is
            // stored under wr.playerName; ShortName removes that tag again.
            Assert.Null(Result(PlayerProfile.SetName("  Sprout  ")));
            Assert.Matches(new Regex(@"^Sprout#\d{4}$"), PlayerProfile.DisplayName);
            Assert.Equal("Sprout", PlayerProfile.ShortName);
            Assert.Equal(PlayerProfile.DisplayName, PlayerPrefs.GetString("wr.playerName"));
        }

        [Fact]
        public void ShortNameKeepsANameStartingWithTheTag()
        {
            // A stored name that begins with # is returned whole, so only a tag after the name is
            // removed.
            PlayerPrefs.SetString("wr.playerName", "#Sprout");
            Assert.False(PlayerProfile.IsSignedIn);
            Assert.Equal("#Sprout", PlayerProfile.ShortName);
        }
    }
}
