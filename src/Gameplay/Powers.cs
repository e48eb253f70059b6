using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>
    /// Everything a pickup orb can be, in one place, so every user of a power agrees about
    /// its category, colour and name.
    /// </summary>
    public static class Powers
    {
        public const float Duration = 30f;

        /// <summary>
        /// What kind of state this power changes. Weapons are their own category, separate
        /// from movement.
        /// </summary>
        public static PowerCategory CategoryOf(PowerType type) => type switch
        {
            PowerType.DoubleShot or PowerType.TripleShot or PowerType.Laser
                or PowerType.Cannon or PowerType.QuadShot
                or PowerType.DoubleCannon => PowerCategory.Weapon,
            PowerType.SpeedUp or PowerType.SpeedUp2 or PowerType.SpeedUp3 => PowerCategory.Movement,
            PowerType.Spring or PowerType.ZeroG => PowerCategory.Mobility,
            PowerType.Magnet => PowerCategory.Utility,
            _ => PowerCategory.Instant,
        };

        /// <summary>
        /// The colour an orb is built from.
        /// </summary>
        public static Color ColorOf(PowerType type) => type switch
        {
            PowerType.DoubleShot => new Color(1f, 0.5f, 0.05f),
            PowerType.TripleShot => new Color(0.95f, 0.1f, 0.1f),
            PowerType.QuadShot => new Color(0.75f, 0.05f, 0.35f),
            PowerType.Laser => new Color(0.6f, 0.2f, 0.95f),
            PowerType.Cannon => new Color(0.35f, 0.4f, 0.5f),
            PowerType.DoubleCannon => new Color(0.2f, 0.25f, 0.35f),
            PowerType.Heal => Color.white,
            PowerType.SpeedUp => new Color(1f, 0.92f, 0.1f),
            PowerType.SpeedUp2 => new Color(1f, 0.72f, 0.05f),
            PowerType.SpeedUp3 => new Color(1f, 0.45f, 0f),
            PowerType.Spring => new Color(0.55f, 1f, 0.15f),
            PowerType.ZeroG => new Color(0.55f, 0.95f, 1f),
            PowerType.Magnet => new Color(0.1f, 0.9f, 0.85f),
            _ => Color.white,
        };

        /// <summary>What reads floating above the orb in the world.</summary>
        public static string ShortNameOf(PowerType type) => type switch
        {
            PowerType.DoubleShot => "2X",
            PowerType.TripleShot => "3X",
            PowerType.QuadShot => "4X",
            PowerType.Laser => "LASER",
            PowerType.Cannon => "CANNON",
            PowerType.DoubleCannon => "2X CANNON",
            PowerType.Heal => "HEAL",
            PowerType.SpeedUp => "SPEED",
            PowerType.SpeedUp2 => "SPEED 2X",
            PowerType.SpeedUp3 => "SPEED 3X",
            PowerType.Spring => "SPRING",
            PowerType.ZeroG => "0G",
            PowerType.Magnet => "MAGNET",
            _ => string.Empty,
        };

        public static string NameOf(PowerType type) => ShortNameOf(type);
    }
}
