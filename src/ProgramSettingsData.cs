/*
 * Holds shader and runtime tuning values with fixed allowed ranges. Normalize clamps each field
 * into its range. TryValidate checks the same ranges in field order and reports only the first
 * failure, as a message. CreateDefault returns the field defaults after clamping, and all of them
 * already lie inside their ranges.
 */
using System;
using UnityEngine;

[Serializable]
public class ProgramSettingsData
{
    [Header("Shader Settings")]
    public float heatBlend = 1.0f;
    public float radius = 5.0f;
    public float intensity = 2.0f;
    public float maxForce = 1.0f;

    [Header("Runtime Settings")]
    public float emaAlpha = 0.25f;
    public int graphRange = 200;
    public float contactPointThreshold = 1.0f;

    [Header("Validation Rules")]
    private const float MinHeatBlend = 0.0f;
    private const float MaxHeatBlend = 1.0f;
    private const float MinRadius = 1.0f;
    private const float MaxRadius = 10.0f;
    private const float MinIntensity = 0.0f;
    private const float MaxIntensity = 5.0f;
    private const float MinMaxForce = 1.0f;
    private const float MaxMaxForce = 50.0f;
    private const int MinGraphRange = 1;
    private const int MaxGraphRange = 500;
    private const float MinEmaAlpha = 0.0f;
    private const float MaxEmaAlpha = 1.0f;
    private const float MinContactPointThreshold = 0.1f;
    private const float MaxContactPointThreshold = 10.0f;

    public void Normalize()
    {
        // Example: a heatBlend of 1.4 becomes 1, and a radius of 0.5 becomes 1.
        heatBlend = Mathf.Clamp(heatBlend, MinHeatBlend, MaxHeatBlend);
        radius = Mathf.Clamp(radius, MinRadius, MaxRadius);
        intensity = Mathf.Clamp(intensity, MinIntensity, MaxIntensity);
        maxForce = Mathf.Clamp(maxForce, MinMaxForce, MaxMaxForce);
        emaAlpha = Mathf.Clamp(emaAlpha, MinEmaAlpha, MaxEmaAlpha);
        // Uses the int overload, so a graphRange of 0 becomes 1 and 800 becomes 500.
        graphRange = Mathf.Clamp(graphRange, MinGraphRange, MaxGraphRange);
        contactPointThreshold = Mathf.Clamp(
            contactPointThreshold,
            MinContactPointThreshold,
            MaxContactPointThreshold
        );
    }

    /// <summary>
    /// Bounds are inclusive, so a value equal to its minimum or maximum passes; after Normalize
    /// every check passes.
    /// </summary>
    public bool TryValidate(out string failureReason)
    {
        // The message reports the bounds that apply, for example 0 and 1 for heatBlend.
        if (heatBlend < MinHeatBlend || heatBlend > MaxHeatBlend)
        {
            failureReason = $"heatBlend는 {MinHeatBlend} 이상 {MaxHeatBlend} 이하이어야 합니다.";
            return false;
        }

        if (radius < MinRadius || radius > MaxRadius)
        {
            failureReason = $"radius는 {MinRadius} 이상 {MaxRadius} 이하이어야 합니다.";
            return false;
        }

        if (intensity < MinIntensity || intensity > MaxIntensity)
        {
            failureReason = $"intensity는 {MinIntensity} 이상 {MaxIntensity} 이하이어야 합니다.";
            return false;
        }

        if (maxForce < MinMaxForce || maxForce > MaxMaxForce)
        {
            failureReason = $"maxForce는 {MinMaxForce} 이상 {MaxMaxForce} 이하이어야 합니다.";
            return false;
        }

        if (emaAlpha < MinEmaAlpha || emaAlpha > MaxEmaAlpha)
        {
            failureReason =
                $"emaAlpha는 {MinEmaAlpha} 이상 {MaxEmaAlpha} 이하이어야 합니다.";
            return false;
        }

        if (graphRange < MinGraphRange || graphRange > MaxGraphRange)
        {
            failureReason =
                $"graphRange는 {MinGraphRange} 이상 {MaxGraphRange} 이하이어야 합니다.";
            return false;
        }

        if (
            contactPointThreshold < MinContactPointThreshold
            || contactPointThreshold > MaxContactPointThreshold
        )
        {
            failureReason =
                $"contactPointThreshold는 {MinContactPointThreshold} 이상 {MaxContactPointThreshold} 이하이어야 합니다.";
            return false;
        }

        // Success sets an empty reason, not null.
        failureReason = string.Empty;
        return true;
    }

    public static ProgramSettingsData CreateDefault()
    {
        var data = new ProgramSettingsData();
        data.Normalize();
        return data;
    }
}
