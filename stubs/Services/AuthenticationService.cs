// Stand-in for Unity Authentication (AuthenticationService): an in-memory sign-in service, as its cloud cannot be had here.
#pragma warning disable CS1998 // async without await: the stand-in answers at once, and failures become faulted tasks as the real service's do
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Unity.Services.Core;
using UnityEngine;

namespace Unity.Services.Authentication
{
    public static class AuthenticationService
    {
        static LocalAuthentication service = new LocalAuthentication();

        public static IAuthenticationService Instance
        {
            get
            {
                if (UnityServices.State != ServicesInitializationState.Initialized)
                    throw new ServicesInitializationException(
                        "The Authentication service was used before Unity Services was initialized. Call UnityServices.InitializeAsync first.");
                return service;
            }
        }

        [ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += () => service = new LocalAuthentication();
        }
    }

    public interface IAuthenticationService
    {
        bool IsSignedIn { get; }
        string PlayerId { get; }
        string PlayerName { get; }
        PlayerInfo PlayerInfo { get; }
        string Profile { get; }
        void SwitchProfile(string profile);
        Task SignInAnonymouslyAsync();
        Task SignInWithUsernamePasswordAsync(string username, string password);
        Task AddUsernamePasswordAsync(string username, string password);
        Task<string> GetPlayerNameAsync(bool refresh = false);
        Task<string> UpdatePlayerNameAsync(string playerName);
        void SignOut(bool clearCredentials = false);
    }

    public class PlayerInfo
    {
        internal PlayerInfo(string username)
        {
            Username = username;
        }

        public string Username { get; }
    }

    public class AuthenticationException : RequestFailedException
    {
        public AuthenticationException(string message) : base(message)
        {
        }
    }

    // The service's side: players, username accounts, and one remembered session per profile.
    internal sealed class LocalAuthentication : IAuthenticationService
    {
        sealed class Player
        {
            public string Id;
            public string Name;
            public string Username;
            public string Password;
        }

        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        readonly Dictionary<string, Player> accounts = new Dictionary<string, Player>(StringComparer.OrdinalIgnoreCase);
        // Profile name to the player its session token belongs to.
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        /// <summary>
        /// The fixed seed makes player IDs and name suffixes come out in the same order after each
        /// reset, unlike the real service.
        /// </summary>
        readonly System.Random random = new System.Random(7);

        string profile = "default";
        Player current;
        string cachedName;

        public bool IsSignedIn => current != null;
        public string PlayerId => current?.Id;
        public string PlayerName => current != null ? cachedName : null;
        public PlayerInfo PlayerInfo => current != null ? new PlayerInfo(current.Username) : null;
        public string Profile => profile;

        public void SwitchProfile(string name)
        {
            if (current != null)
                throw new AuthenticationException("The profile can only be switched while signed out.");
            profile = name;
        }

        public async Task SignInAnonymouslyAsync()
        {
            RequireSignedOut();
            if (!sessions.TryGetValue(profile, out string id))
            {
                var player = new Player { Id = NewPlayerId() };
                players[player.Id] = player;
                id = player.Id;
            }
            Begin(players[id]);
        }

        public async Task SignInWithUsernamePasswordAsync(string username, string password)
        {
            RequireSignedOut();
            if (username == null || !accounts.TryGetValue(username, out Player player) || player.Password != password)
                throw new AuthenticationException("Invalid username or password.");
            Begin(player);
        }

        /// <summary>
        /// This stub checks neither username format nor password strength, whereas the real service
        /// rejects usernames and passwords that break its length and character rules.
        /// </summary>
        public async Task AddUsernamePasswordAsync(string username, string password)
        {
            RequireSignedIn();
            if (current.Username != null)
                throw new AuthenticationException("This player already has a username and password.");
            if (accounts.ContainsKey(username))
                throw new AuthenticationException("A player with that username already exists.");
            current.Username = username;
            current.Password = password;
            accounts[username] = current;
        }

        public async Task<string> GetPlayerNameAsync(bool refresh = false)
        {
            RequireSignedIn();
            if (refresh || cachedName == null)
                cachedName = current.Name;
            return cachedName;
        }

        public async Task<string> UpdatePlayerNameAsync(string playerName)
        {
            RequireSignedIn();
            current.Name = playerName + "#" + random.Next(0, 10000).ToString("D4");
            cachedName = current.Name;
            return cachedName;
        }

        public void SignOut(bool clearCredentials = false)
        {
            current = null;
            cachedName = null;
            if (clearCredentials)
                sessions.Remove(profile);
        }

        void Begin(Player player)
        {
            current = player;
            cachedName = null;
            sessions[profile] = player.Id;
        }

        void RequireSignedIn()
        {
            if (current == null)
                throw new AuthenticationException("No player is signed in.");
        }

        void RequireSignedOut()
        {
            if (current != null)
                throw new AuthenticationException("A player is already signed in.");
        }

        string NewPlayerId()
        {
            const string letters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var id = new StringBuilder(28);
            for (int i = 0; i < 28; i++)
                id.Append(letters[random.Next(letters.Length)]);
            return id.ToString();
        }
    }
}
