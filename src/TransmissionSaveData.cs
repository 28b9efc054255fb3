/*
 * Holds the list of transmission presets. Normalize replaces a null list, drops null entries and
 * normalizes each remaining preset, and CreateDefault returns an empty normalized list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TransmissionSaveData
{
    [Header("Preset Collection")]
    public List<TransmissionPresetData> presets = new();

    public void Normalize()
    {
        if (presets == null)
            presets = new List<TransmissionPresetData>();

        presets.RemoveAll(preset => preset == null);

        foreach (var preset in presets)
            preset.Normalize();
    }

    public static TransmissionSaveData CreateDefault()
    {
        var data = new TransmissionSaveData();
        data.Normalize();
        return data;
    }
}
