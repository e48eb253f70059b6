using System.Collections.Generic;
using System.Linq;
using Fusion;
using UnityEngine;
using DradeNor.Networking;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Makes sure a room has enough characters in it, so nobody ever waits on an empty
    /// match and a half-full one doesn't look dead.
    ///
    /// It keeps adding bots, one at a time, until the characters already in the room
    /// plus its own bots reach <c>fillToPlayers</c>. It takes bots away again when real
    /// players push the room over that number.
    ///
    /// Put it in the scene, not your scripts. Only the state authority does anything
    /// with it. Clients just see the result.
    /// </summary>
    public class BotDirector : NetworkBehaviour
    {
        [Header("How many")]
        [Tooltip("Total characters wanted, real players included. Bots make up the rest.")]
        [SerializeField] private int fillToPlayers = 20;

        [Tooltip("Never add more than this, however empty it is.")]
        [SerializeField] private int maxBots = 19;

        [Header("Arriving")]
        [Tooltip("Seconds before the first bot shows up.")]
        [SerializeField] private float spawnDelay = 3f;

        [Tooltip("Gap between arrivals. Off means they all appear at once, which is "
               + "what a match scene wants — everybody drops together.")]
        [SerializeField] private bool arriveGradually = true;
        [SerializeField] private Vector2 arrivalGap = new Vector2(0.6f, 2.2f);

        [Header("Names")]
        [Tooltip("Bot names are picked from here, with a number after them.")]
        [SerializeField] private string[] names = {
            "Rusty", "Mabel", "Otis", "Hazel", "Dex", "Wren", "Cliff", "Juno",
            "Moss", "Pearl", "Finn", "Ada", "Bruno", "Sage", "Wally", "Nell",
            "Tito", "Opal", "Gil", "Roxy", "Milo", "Fern", "Hank", "Iris"
        };

        [Networked] private TickTimer NextArrival { get; set; }
        private readonly List<NetworkObject> spawned = new List<NetworkObject>();
        private bool warned;

        /// <summary>How many characters are in this room right now, real or bot.</summary>
        public static int Population { get; private set; }

        public override void Spawned()
        {
            Population = 0;

            if (!HasStateAuthority) return;

            NextArrival = TickTimer.CreateFromSeconds(Runner, spawnDelay);
        }

        public override void FixedUpdateNetwork()
        {
            if (!HasStateAuthority) return;

            // Drop any bot that has since gone away, so a dead reference never
            // stands in for a live one.
            spawned.RemoveAll(bot => bot == null || !bot.IsValid);

            // Characters that aren't our bots: connected players, or live characters
            // minus our own bots, whichever is larger.
            int already = Mathf.Max(Runner.ActivePlayers.Count(), PlayerSize.LiveCount - spawned.Count);

            int target = Mathf.Clamp(fillToPlayers - already, 0, maxBots);

            // A real player who arrives may push us over the top, so a bot makes room.
            while (spawned.Count > target)
            {
                if (!Release()) break;
            }

            Population = already + spawned.Count;

            if (!NextArrival.ExpiredOrNotRunning(Runner)) return;
            if (spawned.Count >= target) return;

            Add();
            Schedule(arriveGradually
                ? Random.Range(arrivalGap.x, arrivalGap.y)
                : 0f);
        }

        private void Schedule(float seconds)
        {
            NextArrival = TickTimer.CreateFromSeconds(Runner, Mathf.Max(seconds, Runner.DeltaTime));
        }

        private void Add()
        {
            GameLauncher launcher = ActiveLauncher();
            if (launcher == null)
            {
                if (!warned)
                {
                    warned = true;
                    Debug.LogWarning("BotDirector: no GameLauncher able to spawn in this scene, "
                                   + "so no bots can be added.", this);
                }
                return;
            }

            NetworkObject bot = launcher.SpawnBot(Population + 1);
            if (bot == null) return;

            Dress(bot);
            spawned.Add(bot);
        }

        private bool Release()
        {
            while (spawned.Count > 0)
            {
                NetworkObject bot = spawned[spawned.Count - 1];
                spawned.RemoveAt(spawned.Count - 1);
                if (bot != null && bot.IsValid)
                {
                    Runner.Despawn(bot);
                    return true;
                }
            }
            return false;
        }

        // Whichever launcher can actually spawn in this scene, so it works under
        // either mode rather than caring which one this is.
        private static GameLauncher ActiveLauncher()
        {
            foreach (GameLauncher g in FindObjectsByType<GameLauncher>())
                if (g.CanSpawn) return g;
            return null;
        }

        /// <summary>Takes them all out — between rounds, or when the room empties.</summary>
        public void DespawnAll()
        {
            if (!HasStateAuthority) return;

            foreach (NetworkObject bot in spawned)
            {
                if (bot != null && bot.IsValid) Runner.Despawn(bot);
            }
            spawned.Clear();
            Population = 0;
        }

        private static BotBrain.Skill RollSkill()
        {
            // Mostly ordinary, a few dull, a few dangerous.
            float r = Random.value;
            if (r < 0.35f) return BotBrain.Skill.Weak;
            if (r < 0.80f) return BotBrain.Skill.Fair;
            return BotBrain.Skill.Deadly;
        }

        private void Dress(NetworkObject bot)
        {
            if (bot.TryGetComponent(out BotBrain brain))
            {
                brain.IsBot = true;
                brain.SetSkill(RollSkill());
            }

            if (bot.TryGetComponent(out PlayerVoiceIdentity identity) && names != null && names.Length > 0)
            {
                string picked = names[Random.Range(0, names.Length)];
                identity.DisplayName = $"{picked}{Random.Range(10, 100)}";
            }
        }
    }
}
