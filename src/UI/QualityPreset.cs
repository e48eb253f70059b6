/*
 * An enum of three quality levels: Low is 0, Medium 1, High 2.
 */
using UnityEngine;

namespace DradeNor.UI
{
    public enum QualityPreset
    {
        Low,
        Medium,
        High
    }
}
