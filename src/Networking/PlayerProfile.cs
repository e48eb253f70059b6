using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Unity.Services.Authentication;
using Unity.Services.Core;

namespace DradeNor.Networking
{
    /// <summary>
    /// Who the player is. A username and password that follow them between
    /// machines; or nothing at all, which still signs them in anonymously so
    /// the game works first and asks second.
    /// </summary>
    public static class PlayerProfile
    {
        const string NameKey = "wr.playerName";

        static Task signIn;

        // Held for the life of the process. A second copy trying the
        // same number fails to claim it and takes the next one.
        static Mutex instanceClaim;
        static string instanceProfile;

        public static event Action Changed;

        /// <summary>
        /// Ready is checked first so the authentication instance is only read once Unity Services
        /// has initialized.
        /// </summary>
        public static bool IsSignedIn => Ready && AuthenticationService.Instance.IsSignedIn;

        /// <summary>True when the account has a username and password behind it, as
        /// opposed to an anonymous sign-in that will be gone when they sign out.</summary>
        public static bool HasAccount
        {
            get
            {
                try
                {
                    return IsSignedIn
                           && AuthenticationService.Instance.PlayerInfo is not null
                           && !string.IsNullOrEmpty(AuthenticationService.Instance.PlayerInfo.Username);
                }
                catch (Exception)
                {
                    // Any error while reading the player info counts as having no account.
                    return false;
                }
            }
        }

        public static string PlayerId => IsSignedIn ? AuthenticationService.Instance.PlayerId : string.Empty;

        /// <summary>The chosen name, or a guest placeholder while they have not picked one.</summary>
        public static string DisplayName
        {
            get
            {
                if (IsSignedIn && !string.IsNullOrEmpty(AuthenticationService.Instance.PlayerName))
                    return Trim(AuthenticationService.Instance.PlayerName);
                return PlayerPrefs.GetString(NameKey, "Guest");
            }
        }

        /// <summary>The chosen name without the '#1234' the service appends to it.</summary>
        public static string ShortName
        {
            get
            {
                string name = DisplayName;
                int split = name.IndexOf('#');
                // A name with no '#', or one that starts with '#', is returned whole.
                // "Spud42#1234" becomes "Spud42".
                return split > 0 ? name.Substring(0, split) : name;
            }
        }

        static bool Ready
        {
            get
            {
                try { return UnityServices.State == ServicesInitializationState.Initialized; }
                catch (Exception) { return false; }
            }
        }

        /// <summary>The first caller does the work and everyone after awaits the same task.</summary>
        public static Task EnsureSignedIn()
        {
            // A failed sign-in is logged rather than thrown, so a cached task that completed with
            // nobody signed in is tried again.
            if (signIn == null || signIn.IsCompleted && !IsSignedIn)
                signIn = SignInOnce();
            return signIn;
        }

        static async Task SignInOnce()
        {
            try
            {
                if (UnityServices.State != ServicesInitializationState.Initialized)
                    await UnityServices.InitializeAsync();

                // A second running copy becomes a different player, so both
                // of them can be in the party. Must happen before the
                // service starts remembering whoever it is.
                string profile = ChooseProfile();
                if (!string.IsNullOrEmpty(profile))
                    AuthenticationService.Instance.SwitchProfile(profile);

                if (!AuthenticationService.Instance.IsSignedIn)
                    await AuthenticationService.Instance.SignInAnonymouslyAsync();

                await EnsureName();

                // Raised only when every step above has succeeded.
                Changed?.Invoke();
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"PlayerProfile: could not sign in — {exception.Message}");
            }
        }

        static async Task EnsureName()
        {
            string current = await AuthenticationService.Instance.GetPlayerNameAsync();
            // An existing name is kept, so a returning player is not renamed.
            if (!string.IsNullOrEmpty(current))
                return;

            await AuthenticationService.Instance.UpdatePlayerNameAsync(StarterName());
        }

        static readonly string[] StarterWords =
        {
            "Spud", "Bolt", "Pip", "Nugget", "Zap", "Bean", "Chomp", "Blip",
            "Tank", "Gus", "Pop", "Crumb", "Munch", "Dash", "Rumble", "Snack"
        };

        /// <summary>
        /// The upper bounds are exclusive, so the number is always 10 to 99, giving names like
        /// "Bolt57".
        /// </summary>
        static string StarterName() =>
            StarterWords[UnityEngine.Random.Range(0, StarterWords.Length)]
            + UnityEngine.Random.Range(10, 100).ToString();

        static string ChooseProfile()
        {
            string asked = ProfileFromCommandLine();
            if (!string.IsNullOrEmpty(asked))
                return asked;

            // Copies opened by hand have no profile on them. Each running one
            // takes the first free number, and that number names its profile
            // for as long as it runs.
            if (instanceClaim != null)
                return instanceProfile;

            for (int i = 0; i < 8; i++)
            {
                // The first copy to create a named mutex owns it. A copy that finds the name
                // already taken frees its handle and tries the next slot.
                var claim = new Mutex(true, $"DradeNor.Instance.{i}", out bool owned);
                if (!owned)
                {
                    claim.Dispose();
                    continue;
                }

                instanceClaim = claim;
                // Slot 0 keeps the "default" profile and later slots are numbered from 2, so the
                // second copy running gets "instance2" and the third gets "instance3".
                return instanceProfile = i == 0 ? "default" : $"instance{i + 1}";
            }

            // This is reached when all eight slots are held, so that copy shares "default" with
            // the first.
            return "default";
        }

        /// <summary>Returns an error message for the player, or null on success.</summary>
        public static async Task<string> CreateAccount(string username, string password)
        {
            string problem = Validate(username, password);
            if (problem != null)
                return problem;

            try
            {
                await EnsureSignedIn();
                // Sign-in comes first because the login is attached to whichever player is
                // currently signed in.
                await AuthenticationService.Instance.AddUsernamePasswordAsync(username, password);
                Changed?.Invoke();
                return null;
            }
            catch (Exception exception)
            {
                return Explain(exception);
            }
        }

        /// <summary>Abandons whoever they were for the account behind these details.</summary>
        public static async Task<string> SignIn(string username, string password)
        {
            string problem = Validate(username, password);
            if (problem != null)
                return problem;

            try
            {
                if (UnityServices.State != ServicesInitializationState.Initialized)
                    await UnityServices.InitializeAsync();

                if (AuthenticationService.Instance.IsSignedIn)
                {
                    AuthenticationService.Instance.SignOut(false);
                    // The cached task belonged to the previous player. If the sign-in below
                    // throws, the next EnsureSignedIn starts over as a guest.
                    signIn = null;
                }

                await AuthenticationService.Instance.SignInWithUsernamePasswordAsync(username, password);

                // Fetches the account's own name from the service.
                await AuthenticationService.Instance.GetPlayerNameAsync(refresh: true);

                Changed?.Invoke();
                return null;
            }
            catch (Exception exception)
            {
                return Explain(exception);
            }
        }

        /// <summary>Returns an error message for the player, or null on success.</summary>
        public static async Task<string> SetName(string name)
        {
            name = name?.Trim();
            // Trimming happens before the length checks, so surrounding spaces do not count toward
            // the 3 to 20 limit.
            if (string.IsNullOrEmpty(name) || name.Length < 3)
                return "Pick a name of at least 3 characters.";
            if (name.Length > 20)
                return "Names can be at most 20 characters.";

            try
            {
                await EnsureSignedIn();
                await AuthenticationService.Instance.UpdatePlayerNameAsync(name);

                // Kept locally for when there is no sign-in to read it from.
                PlayerPrefs.SetString(NameKey, DisplayName);
                PlayerPrefs.Save();

                Changed?.Invoke();
                return null;
            }
            catch (Exception exception)
            {
                return Explain(exception);
            }
        }

        public static void SignOut()
        {
            if (!IsSignedIn)
                return;

            // Clears the stored credentials, then signs in again as a new guest.
            AuthenticationService.Instance.SignOut(clearCredentials: true);
            signIn = null;

            // Listeners hear about the sign-out now and hear again when the new guest is signed
            // in.
            Changed?.Invoke();
            // This is not awaited. Any failure is logged inside SignInOnce.
            _ = EnsureSignedIn();
        }

        static string Validate(string username, string password)
        {
            if (string.IsNullOrWhiteSpace(username) || username.Length < 3 || username.Length > 20)
                return "Username must be 3-20 characters.";

            if (string.IsNullOrEmpty(password) || password.Length < 8 || password.Length > 30)
                return "Password must be 8-30 characters.";

            bool upper = false, lower = false, digit = false, symbol = false;
            foreach (char character in password)
            {
                // Each character counts toward one class only, and anything that is not a letter
                // or digit, including a space, counts as a symbol. "Abcdefg1!" passes.
                if (char.IsUpper(character)) upper = true;
                else if (char.IsLower(character)) lower = true;
                else if (char.IsDigit(character)) digit = true;
                else symbol = true;
            }

            if (!upper || !lower || !digit || !symbol)
                return "Password needs an upper case, a lower case, a number and a symbol.";

            return null;
        }

        static string Explain(Exception exception)
        {
            string text = exception.Message;

            // These checks match on the message text, in this order. Only an error matching none
            // of them is logged.
            if (text.Contains("already exists", StringComparison.OrdinalIgnoreCase))
                return "That username is taken.";
            if (text.Contains("invalid", StringComparison.OrdinalIgnoreCase))
                return "Wrong username or password.";
            if (text.Contains("network", StringComparison.OrdinalIgnoreCase)
                || text.Contains("transport", StringComparison.OrdinalIgnoreCase))
                return "No connection. Check your internet.";

            Debug.LogWarning($"{nameof(PlayerProfile)}: {exception}");
            return "Something went wrong. Try again.";
        }

        /// <summary>Cuts the name to at most 31 characters.</summary>
        static string Trim(string name) =>
            name.Length <= 31 ? name : name.Substring(0, 31);

        /// <summary>The argument after -profile.</summary>
        static string ProfileFromCommandLine()
        {
            string[] args = Environment.GetCommandLineArgs();
            // The loop stops one short of the end so args[i + 1] always exists. A "-profile" given
            // as the last argument is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "-profile")
                    return args[i + 1];
            }
            return null;
        }
    }
}
