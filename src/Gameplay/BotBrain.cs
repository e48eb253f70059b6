using Fusion;
using UnityEngine;
using DradeNor.Networking;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Plays a bot the way a player would: it decides the same input a human's keys and
    /// mouse make, and the character moves and shoots by the very code that input drives.
    ///
    /// Every player prefab carries one; a human's copy has IsBot false and does nothing.
    /// The decisions are made on the state authority only, once a tick.
    /// </summary>
    [RequireComponent(typeof(PlayerSize))]
    public class BotBrain : NetworkBehaviour
    {
        public enum Skill { Weak, Fair, Deadly }

        [Tooltip("How far away a bot notices food.")]
        [SerializeField] private float sightRange = 40f;

        [Tooltip("How far from home a bot with nothing to do strays, where there is no fire's ring.")]
        [SerializeField] private float wanderRadius = 10f;

        /// <summary>Set by BotDirector on the characters it spawns.</summary>
        public bool IsBot { get; set; }

        /// <summary>Whether this brain drives its character: a bot, on the state authority, still in the match.</summary>
        public bool IsActive => IsBot && Object != null && HasStateAuthority && !size.IsEliminated;

        private PlayerSize size;
        private PlayerShooter shooter;

        // What the skill sets: how far it fights, how wide its aim strays in degrees,
        // and how many seconds it takes to notice a change. Fair until told otherwise.
        private float range = 28f;
        private float aimError = 4f;
        private float reaction = 0.4f;

        private NetworkInputData input;
        private float decidedAt = -1f;
        private float nextThink;
        private float nextWander;
        private Vector3 home;
        private Vector3 wanderPoint;
        private PlayerSize target;
        private FoodPickup food;
        private Vector3 aimSlip;
        private float strafe = 1f;

        private void Awake()
        {
            size = GetComponent<PlayerSize>();
            TryGetComponent(out shooter);
        }

        public override void Spawned()
        {
            home = transform.position;
            input.Yaw = transform.eulerAngles.y;
        }

        public void SetSkill(Skill skill)
        {
            // Weak: slow and wide. Deadly: quick and close.
            (range, aimError, reaction) = skill switch
            {
                Skill.Weak => (18f, 9f, 0.8f),
                Skill.Deadly => (40f, 1.5f, 0.15f),
                _ => (28f, 4f, 0.4f),
            };
        }

        /// <summary>
        /// This tick's input. Whoever asks first this tick decides it, so the movement and
        /// the gun read the same input whichever of them runs first.
        /// </summary>
        public NetworkInputData CurrentInput
        {
            get
            {
                if (decidedAt != Runner.SimulationTime)
                {
                    decidedAt = Runner.SimulationTime;
                    input = Decide();
                }
                return input;
            }
        }

        private NetworkInputData Decide()
        {
            if (Runner.SimulationTime >= nextThink)
            {
                nextThink = Runner.SimulationTime + reaction;
                Think();
            }

            // Facing is kept from the last tick unless something turns it.
            var next = new NetworkInputData { Yaw = input.Yaw };
            FireStorm storm = FireStorm.Instance;

            if (storm != null && Outside(storm, transform.position))
            {
                // Caught in the fire: sprint back toward the centre before anything else.
                Head(ref next, storm.Center);
                next.Buttons.Set(InputButton.Sprint, true);
            }
            else if (CanFight())
            {
                Vector3 eye = Body(size);
                Vector3 aim = Body(target);
                aim += aimSlip * Vector3.Distance(eye, aim);

                Vector3 to = aim - eye;
                next.Yaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
                next.Pitch = -Mathf.Atan2(to.y, new Vector2(to.x, to.z).magnitude) * Mathf.Rad2Deg;
                next.AimPoint = aim;
                next.Move = new Vector2(strafe, 0f);
                next.Buttons.Set(InputButton.Fire, true);
            }
            else
            {
                Head(ref next, food != null ? food.transform.position : wanderPoint);
            }

            return next;
        }

        /// <summary>Looks around: who to fight, how the aim strays, what to eat, where to wander.</summary>
        private void Think()
        {
            target = NearestEnemy();
            aimSlip = Random.insideUnitSphere * Mathf.Tan(aimError * Mathf.Deg2Rad);
            if (Random.value < 0.3f) strafe = -strafe;

            food = size.IsFull ? null : NearestFood();

            if (Runner.SimulationTime >= nextWander || Flat(transform.position - wanderPoint) < 1.5f)
            {
                nextWander = Runner.SimulationTime + Random.Range(4f, 8f);
                // Inside the fire's ring where there is one, well clear of its edge.
                FireStorm storm = FireStorm.Instance;
                Vector2 offset = Random.insideUnitCircle * (storm != null ? storm.CurrentRadius * 0.5f : wanderRadius);
                wanderPoint = (storm != null ? storm.Center : home) + new Vector3(offset.x, 0f, offset.y);
            }
        }

        private bool CanFight()
        {
            return target != null && !target.IsEliminated && PlayerSize.CombatEnabled
                && shooter != null && size.CanSpend(shooter.ShotCost);
        }

        private PlayerSize NearestEnemy()
        {
            PlayerSize best = null;
            float nearest = range;

            foreach (PlayerSize other in PlayerSize.All)
            {
                if (other == null || other == size || other.IsEliminated) continue;
                if (other.Object == null || !other.Object.IsValid) continue;

                float distance = Vector3.Distance(Body(other), Body(size));
                if (distance > nearest) continue;

                best = other;
                nearest = distance;
            }
            return best;
        }

        private FoodPickup NearestFood()
        {
            FoodPickup best = null;
            float nearest = sightRange;
            FireStorm storm = FireStorm.Instance;

            foreach (FoodPickup piece in FoodPickup.All)
            {
                if (piece == null) continue;

                // Not worth walking into the fire for.
                if (storm != null && Outside(storm, piece.transform.position)) continue;

                float distance = Flat(piece.transform.position - transform.position);
                if (distance > nearest) continue;

                best = piece;
                nearest = distance;
            }
            return best;
        }

        /// <summary>Turns toward a point and walks forward, as a stick pushed up moves along the camera.</summary>
        private void Head(ref NetworkInputData next, Vector3 point)
        {
            Vector3 to = point - transform.position;
            if (Flat(to) < 0.5f) return;

            next.Yaw = Mathf.Atan2(to.x, to.z) * Mathf.Rad2Deg;
            next.Move = Vector2.up;
        }

        private static bool Outside(FireStorm storm, Vector3 position)
        {
            return Flat(position - storm.Center) > storm.CurrentRadius;
        }

        // The middle of a player's body, which grows with their size.
        private static Vector3 Body(PlayerSize player)
        {
            return player.transform.position + (player.Controller != null ? player.Controller.center : Vector3.up);
        }

        // Distances on XZ only, as the storm measures them.
        private static float Flat(Vector3 offset)
        {
            return new Vector2(offset.x, offset.z).magnitude;
        }
    }
}
