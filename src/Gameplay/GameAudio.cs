using UnityEngine;
using DradeNor.Networking;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// All the game's sound effects, driven entirely off existing C# events so
    /// any of these can be swapped for a real clip later without touching the
    /// code that triggers it. Every slot falls back to <see cref="shootClip"/>
    /// or silence rather than throwing when a clip is left empty.
    ///
    /// World clips are spawned on a throwaway AudioSource at the source's
    /// position; the ones that belong to the local player only (shots, hurt,
    /// storm, match starting) go through a dedicated 2D source so they're at
    /// full volume and positionless.
    /// </summary>
    public class GameAudio : MonoBehaviour
    {
        [Header("Shooting")]
        [Tooltip("Ordinary bullet.")]
        [SerializeField] private AudioClip shootClip;

        [Tooltip("Heavy cannon slug.")]
        [SerializeField] private AudioClip cannonClip;

        [Tooltip("Laser bolt or beam.")]
        [SerializeField] private AudioClip laserClip;

        [Tooltip("Played when you pull the trigger with no energy left.")]
        [SerializeField] private AudioClip dryFireClip;

        [Header("Impacts")]
        [Tooltip("Played where a shot lands on a player.")]
        [SerializeField] private AudioClip hitClip;

        [Tooltip("Played where a shot hits the world.")]
        [SerializeField] private AudioClip impactClip;

        [Tooltip("Played on your own machine when YOU get hit.")]
        [SerializeField] private AudioClip hurtClip;

        [Header("Pickups")]
        [SerializeField] private AudioClip eatClip;

        [Tooltip("Picking up any power orb.")]
        [SerializeField] private AudioClip powerUpClip;

        [Tooltip("Played instead when the orb was a Heal.")]
        [SerializeField] private AudioClip healClip;

        [Tooltip("Pitch per tier: small, medium, large. Bigger food, deeper sound.")]
        [SerializeField] private float[] eatPitchByTier = { 1.25f, 1.05f, 0.85f };

        [Header("Warnings")]
        [Tooltip("The storm is about to close.")]
        [SerializeField] private AudioClip stormWarningClip;

        [Tooltip("The storm has started moving.")]
        [SerializeField] private AudioClip stormClosingClip;

        [Tooltip("The match is about to begin, in the lobby.")]
        [SerializeField] private AudioClip matchStartingClip;

        [Tooltip("Looping roar while you're caught in the fire.")]
        [SerializeField] private AudioClip burningLoopClip;

        [Header("Player")]
        [SerializeField] private AudioClip deathClip;

        [Tooltip("Played when you land after the drop.")]
        [SerializeField] private AudioClip landingClip;

        [Header("Mix")]
        [Range(0f, 1f)]
        [SerializeField] private float volume = 0.8f;

        [Tooltip("How far away world sounds can still be heard.")]
        [SerializeField] private float maxDistance = 60f;

        // 2D source for anything that's about the local player (hurt, warnings).
        private AudioSource localSource;
        // Separate looping source for the burning roar, driven by Update rather
        // than an event because it's a state, not a moment.
        private AudioSource burningSource;
        private bool announcedMatchStart;

        private void Awake()
        {
            localSource = gameObject.AddComponent<AudioSource>();
            localSource.playOnAwake = false;
            localSource.spatialBlend = 0f;
            localSource.volume = volume;

            burningSource = gameObject.AddComponent<AudioSource>();
            burningSource.playOnAwake = false;
            burningSource.loop = true;
            burningSource.spatialBlend = 0f;
            burningSource.volume = 0f;
            burningSource.clip = burningLoopClip;
        }

        private void OnEnable()
        {
            PlayerShooter.WeaponFired += OnWeaponFired;
            PlayerShooter.ShotDenied += OnShotDenied;
            Projectile.Impact += OnImpact;
            FoodPickup.Eaten += OnFoodEaten;
            PowerUpOrb.Collected += OnPowerCollected;
            PlayerSize.Hurt += OnHurt;
            PlayerSize.Eliminated += OnEliminated;
            FireStorm.StageChanged += OnStormStage;
            LobbyController.CountdownChanged += OnCountdown;
        }

        private void OnDisable()
        {
            PlayerShooter.WeaponFired -= OnWeaponFired;
            PlayerShooter.ShotDenied -= OnShotDenied;
            Projectile.Impact -= OnImpact;
            FoodPickup.Eaten -= OnFoodEaten;
            PowerUpOrb.Collected -= OnPowerCollected;
            PlayerSize.Hurt -= OnHurt;
            PlayerSize.Eliminated -= OnEliminated;
            FireStorm.StageChanged -= OnStormStage;
            LobbyController.CountdownChanged -= OnCountdown;
        }

        private void Update()
        {
            UpdateBurningLoop();
        }

        private void UpdateBurningLoop()
        {
            if (burningSource == null || burningSource.clip == null)
            {
                return;
            }

            FireStorm storm = FireStorm.Instance;
            PlayerSize player = PlayerSize.Local;
            bool burning = storm != null
                && storm.HasStarted
                && player != null
                && !player.IsEliminated
                && Vector3.Distance(
                    new Vector3(player.transform.position.x, 0f, player.transform.position.z),
                    new Vector3(storm.Center.x, 0f, storm.Center.z)) > storm.CurrentRadius;

            if (burning && !burningSource.isPlaying)
            {
                burningSource.Play();
            }

            burningSource.volume = Mathf.MoveTowards(
                burningSource.volume,
                burning ? volume : 0f,
                Time.deltaTime * 1.5f);

            // Stop fully once faded out, so this isn't a wasted active source
            // sitting on an invisible volume.
            if (!burning && burningSource.volume <= 0.001f && burningSource.isPlaying)
            {
                burningSource.Stop();
            }
        }

        private void OnWeaponFired(PowerType weapon)
        {
            AudioClip clip = weapon switch
            {
                PowerType.Cannon => cannonClip != null ? cannonClip : shootClip,
                PowerType.Laser => laserClip != null ? laserClip : shootClip,
                _ => shootClip
            };

            PlayLocal(clip, Random.Range(0.95f, 1.05f));
        }

        private void OnShotDenied()
        {
            PlayLocal(dryFireClip);
        }

        private void OnImpact(Vector3 position, bool hitPlayer)
        {
            PlayAt(hitPlayer ? hitClip : impactClip, position);
        }

        private void OnHurt(PlayerSize victim, float amount)
        {
            if (victim != null && victim == PlayerSize.Local)
            {
                PlayLocal(hurtClip);
            }
        }

        private void OnFoodEaten(Vector3 position, int tierIndex)
        {
            PlayAt(eatClip, position, eatPitchByTier != null && eatPitchByTier.Length > 0
                ? eatPitchByTier[Mathf.Clamp(tierIndex, 0, eatPitchByTier.Length - 1)]
                : 1f);
        }

        private void OnPowerCollected(Vector3 position, PowerType type)
        {
            AudioClip clip = type == PowerType.Heal && healClip != null ? healClip : powerUpClip;
            PlayAt(clip, position);
        }

        private void OnEliminated(PlayerSize player)
        {
            if (player != null)
            {
                PlayAt(deathClip, player.transform.position);
            }
        }

        private void OnStormStage(int stage)
        {
            if (stage > 0)
            {
                PlayLocal(stormClosingClip != null ? stormClosingClip : stormWarningClip);
            }
        }

        private void OnCountdown(float secondsLeft)
        {
            // A negative value means the match isn't counting down. Treat ONLY
            // the edge into a real countdown as the "match is starting" moment;
            // reset on the idle sample.
            if (secondsLeft < 0f)
            {
                announcedMatchStart = false;
                return;
            }

            if (announcedMatchStart)
            {
                return;
            }

            announcedMatchStart = true;
            PlayLocal(matchStartingClip);
        }

        /// <summary>Warning cue for the storm being about to close.</summary>
        public void PlayStormWarning()
        {
            PlayLocal(stormWarningClip);
        }

        /// <summary>Played when the player touches down after the drop.</summary>
        public void PlayLanding(Vector3 position)
        {
            PlayAt(landingClip, position);
        }

        private void PlayLocal(AudioClip clip, float pitch = 1f)
        {
            if (clip == null || localSource == null)
            {
                return;
            }

            localSource.pitch = pitch;
            localSource.PlayOneShot(clip, volume);
        }

        private void PlayAt(AudioClip clip, Vector3 position, float pitch = 1f)
        {
            if (clip == null)
            {
                return;
            }

            // Skip anything clearly outside the audible range rather than
            // spawning a source that immediately fades to silence.
            Camera cam = Camera.main;
            if (cam != null && Vector3.Distance(cam.transform.position, position) > maxDistance)
            {
                return;
            }

            GameObject go = new GameObject("SFX " + clip.name);
            go.transform.position = position;

            AudioSource source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.volume = volume;
            source.pitch = pitch;
            source.spatialBlend = 1f;
            source.maxDistance = maxDistance;
            source.rolloffMode = AudioRolloffMode.Linear;
            source.Play();

            Destroy(go, clip.length / Mathf.Max(0.1f, pitch) + 0.1f);
        }
    }
}
