using UnityEngine;

namespace DradeNor.Gameplay
{
    /// <summary>Small, Medium, or Large.</summary>
    public enum FoodTier
    {
        Small,
        Medium,
        Large
    }
}
