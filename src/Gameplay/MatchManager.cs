using System;
using System.Linq;
using Fusion;
using UnityEngine;
using DradeNor.Networking;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Watches every player's size and declares a winner once only one is left.
    /// The match logic only runs on the state authority.
    /// </summary>
    public class MatchManager : NetworkBehaviour
    {
        [Tooltip("Players who must be present before a winner can be declared. Stops a solo test match ending the moment it starts.")]
        [SerializeField] private int minimumPlayersForWin = 2;

        [Tooltip("Seconds of peace after the drop. Nobody can be hurt until everyone has landed — without this, players shoot each other out of the sky at starting size, where one hit is fatal.")]
        [SerializeField] private float landingGrace = 25f;

        public static MatchManager Instance { get; private set; }

        /// <summary>Fires on every client when someone is eliminated, with their finishing place.</summary>
        public static event Action<PlayerSize, int> PlayerEliminated;

        /// <summary>Fires on every client once a winner is decided.</summary>
        public static event Action<PlayerRef> MatchEnded;

        /// <summary>Fires on every client when a player is eliminated, with the
        /// killer's and the victim's names, so the UI can show a kill feed.
        /// Empty killer name means there was no last attacker.</summary>
        public static event Action<string, string> Killed;

        [Networked] private NetworkBool CombatOpen { get; set; }
        [Networked] private TickTimer Landing { get; set; }
        [Networked] public NetworkBool MatchOver { get; private set; }
        [Networked] private PlayerRef Winner { get; set; }
        [Networked] private int PlayersAlive { get; set; }

        /// <summary>
        /// Players who are in the match: the larger of the spawned bodies in
        /// PlayerSize.All and Runner.ActivePlayers at the start, and never
        /// lower than the spawned bodies afterwards.
        /// </summary>
        [Networked] public int TotalPlayers { get; private set; }

        public override void Spawned()
        {
            Instance = this;

            // Runs on every client: combat stays locked until the landing
            // grace has passed.
            PlayerSize.CombatEnabled = false;

            if (!HasStateAuthority) return;

            CombatOpen = false;
            Landing = TickTimer.CreateFromSeconds(Runner, landingGrace);
            TotalPlayers = Mathf.Max(PlayerSize.All.Count, Runner.ActivePlayers.Count());
            PlayersAlive = TotalPlayers;
        }

        public override void FixedUpdateNetwork()
        {
            if (HasStateAuthority)
            {
                // The larger of the two: never let this number go DOWN or a
                // winner could be declared while someone is still mid-join.
                TotalPlayers = Mathf.Max(TotalPlayers, PlayerSize.All.Count);

                if (!CombatOpen && Landing.ExpiredOrNotRunning(Runner))
                {
                    CombatOpen = true;
                }
            }

            PlayerSize.CombatEnabled = CombatOpen;
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            if (Instance == this)
            {
                Instance = null;
            }

            // So leaving a finished match doesn't leave the menu body locked.
            PlayerSize.CombatEnabled = true;
        }

        private void OnEnable()
        {
            PlayerSize.Eliminated += OnPlayerEliminated;
        }

        private void OnDisable()
        {
            PlayerSize.Eliminated -= OnPlayerEliminated;
        }

        private void OnPlayerEliminated(PlayerSize player)
        {
            if (!HasStateAuthority || MatchOver || player == null)
            {
                return;
            }

            if (!CombatOpen)
            {
                // The landing grace hasn't closed, so eliminations don't count yet.
                return;
            }

            int before = CountAlive();
            PlayersAlive = before;
            TotalPlayers = Mathf.Max(TotalPlayers, PlayerSize.All.Count);

            // Rank is computed from who was alive when this kill happened, so
            // the first death of a 4-player match is 4th place, not 3rd.
            int rank = before + 1;
            RpcEliminated(player.Object.InputAuthority, rank);
            RpcKillFeed(NameOf(player.LastAttacker), NameOf(player));

            if (before > 1 || TotalPlayers < minimumPlayersForWin)
            {
                return;
            }

            PlayerSize survivor = FindLastSurvivor();
            MatchOver = true;
            Winner = survivor != null && survivor.Object != null
                ? survivor.Object.InputAuthority
                : PlayerRef.None;

            RpcMatchEnded(Winner);
        }

        private static int CountAlive()
        {
            int alive = 0;
            foreach (PlayerSize player in PlayerSize.All)
            {
                if (player != null && !player.IsEliminated)
                {
                    alive++;
                }
            }
            return alive;
        }

        private static PlayerSize FindLastSurvivor()
        {
            foreach (PlayerSize player in PlayerSize.All)
            {
                if (player != null && !player.IsEliminated)
                {
                    return player;
                }
            }
            return null;
        }

        private static string NameOf(PlayerSize player)
        {
            if (player == null)
            {
                return string.Empty;
            }

            // Read the current DisplayName so a rename reaches the kill feed too.
            if (player.TryGetComponent(out PlayerVoiceIdentity identity))
            {
                string name = identity.DisplayName.ToString();
                if (!string.IsNullOrEmpty(name))
                {
                    return name;
                }
            }

            return "Someone";
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RpcEliminated(PlayerRef player, int rank)
        {
            Debug.Log($"[MatchManager] {player} eliminated, finished {rank}.");
            PlayerEliminated?.Invoke(player == Runner.LocalPlayer ? PlayerSize.Local : null, rank);
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RpcKillFeed(NetworkString<_32> killer, NetworkString<_32> victim)
        {
            Killed?.Invoke(killer.ToString(), victim.ToString());
        }

        [Rpc(RpcSources.StateAuthority, RpcTargets.All)]
        private void RpcMatchEnded(PlayerRef winner)
        {
            Debug.Log($"[MatchManager] Match over. Winner: {winner}");
            MatchEnded?.Invoke(winner);
        }
    }
}
