/*
 * Declares a five-value category enum stored in one byte.
 */
namespace DradeNor.Gameplay
{
    public enum PowerCategory : byte
    {
        Instant,
        Weapon,
        Movement,
        Utility,
        Mobility
    }
}
