/*
 * Holds the list of CAN FD presets and the index of the selected one, and repairs both before use.
 * Normalize drops null presets, normalizes each remaining one, collapses repeated copies of the
 * default preset, guarantees at least one preset and resets an out-of-range selection to 0.
 * TryGetSelectedPreset and CreateDefault both run Normalize first, so the index they read is in
 * range.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ConnectionSettingsData
{
    [Header("Preset Collection")]
    public List<CANFDSettings> canfdSettings = new();

    [Header("Selection State")]
    public int selectedCANFDPresetIndex;

    public void Normalize()
    {
        if (canfdSettings == null)
            canfdSettings = new List<CANFDSettings>();

        canfdSettings.RemoveAll(settings => settings == null);

        foreach (var settings in canfdSettings)
            settings.Normalize();

        // Runs after the per-preset Normalize so the comparison with the default sees normalized
        // values.
        RemoveRepeatedDefaultPresets();

        // An empty list, including one that held only nulls, gets a single default preset, which
        // makes index 0 valid for the check below.
        if (canfdSettings.Count == 0)
            canfdSettings.Add(CANFDSettings.CreateDefault());

        // Example: selection 3 with two presets, or selection -1, becomes 0.
        if (selectedCANFDPresetIndex < 0 || selectedCANFDPresetIndex >= canfdSettings.Count)
            selectedCANFDPresetIndex = 0;
    }

    private void RemoveRepeatedDefaultPresets()
    {
        // Zero or one preset cannot contain a repeat.
        if (canfdSettings.Count <= 1)
            return;

        CANFDSettings defaultPreset = CANFDSettings.CreateDefault();
        bool hasDefaultPreset = false;
        int keptDefaultIndex = -1;

        // Walks backwards so RemoveAt never shifts an unvisited index. The last default-equal
        // preset is kept and earlier copies are removed, and a selected copy moves to the kept
        // one. Example: [D, A, D] with selection 2 or 0 becomes [A, D] with selection 1.
        for (int i = canfdSettings.Count - 1; i >= 0; i--)
        {
            if (!IsSameAsDefaultPreset(canfdSettings[i], defaultPreset))
                continue;

            if (!hasDefaultPreset)
            {
                hasDefaultPreset = true;
                keptDefaultIndex = i;
                continue;
            }

            canfdSettings.RemoveAt(i);

            if (selectedCANFDPresetIndex == i)
                selectedCANFDPresetIndex = keptDefaultIndex;

            if (selectedCANFDPresetIndex > i)
                selectedCANFDPresetIndex--;

            // Every removal lies before the kept copy, so the kept copy's index moves down by one.
            keptDefaultIndex--;
        }
    }

    /// <summary>
    /// Compares field by field against a freshly built default; a null on either side counts as not
    /// equal.
    /// </summary>
    private static bool IsSameAsDefaultPreset(CANFDSettings settings, CANFDSettings defaultPreset)
    {
        if (settings == null || defaultPreset == null)
            return false;

        return settings.name == defaultPreset.name
            && settings.handle == defaultPreset.handle
            && settings.f_clockIndex == defaultPreset.f_clockIndex
            && settings.f_clock == defaultPreset.f_clock
            && settings.nom_brpIndex == defaultPreset.nom_brpIndex
            && settings.nom_brp == defaultPreset.nom_brp
            && settings.nom_tseg1 == defaultPreset.nom_tseg1
            && settings.nom_tseg2 == defaultPreset.nom_tseg2
            && settings.nom_sjw == defaultPreset.nom_sjw
            && settings.data_brpIndex == defaultPreset.data_brpIndex
            && settings.data_brp == defaultPreset.data_brp
            && settings.data_tseg1 == defaultPreset.data_tseg1
            && settings.data_tseg2 == defaultPreset.data_tseg2
            && settings.data_sjw == defaultPreset.data_sjw;
    }

    public bool TryGetSelectedPreset(out CANFDSettings selectedPreset, out string failureReason)
    {
        // Normalize changes this object, so reading the selection can also rewrite the stored list
        // and index.
        Normalize();
        selectedPreset = canfdSettings[selectedCANFDPresetIndex];
        // The preset is returned even when validation fails, together with the reason.
        return selectedPreset.TryValidate(out failureReason);
    }

    public static ConnectionSettingsData CreateDefault()
    {
        var data = new ConnectionSettingsData();
        data.Normalize();
        return data;
    }
}
