/*
 * Shared bounds for dock split ratios: a valid ratio lies in 0.3–0.7 inclusive, so 0.3 passes and
 * 0.29 fails, and clamping moves any other value to the nearer bound, so 0.85 becomes 0.7.
 */
using UnityEngine;

public static class DockLayoutRules
{
    public const float MinSplitRatio = 0.3f;
    public const float DefaultSplitRatio = 0.5f;
    public const float MaxSplitRatio = 0.7f;

    public static bool IsSplitRatioInRange(float ratio)
    {
        return ratio >= MinSplitRatio && ratio <= MaxSplitRatio;
    }

    public static float ClampSplitRatio(float ratio)
    {
        return Mathf.Clamp(ratio, MinSplitRatio, MaxSplitRatio);
    }
}
