using UnityEngine;

namespace DradeNor.UI
{
    public enum HudAlign { Center, UpperCenter, LowerCenter }

    public enum QualityPreset
    {
        Low,
        Medium,
        High
    }
}
