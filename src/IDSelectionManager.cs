/*
 * Keeps the list of sensor presets and announces each addition or removal through events,
 * ContactPointManager being one listener. It also asks HeatmapSensorManagerFactory, when one
 * exists, to create or destroy the matching sensor manager. EnsureDefaults fills an empty list
 * from SensorFrameLayout's defaults. User additions must be ProtoType presets that pass
 * validation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IDSelectionManager : Singleton<IDSelectionManager>
{
    public event Action<IDSelectionPresetData> OnPresetAdded;
    public event Action<IDSelectionPresetData> OnPresetRemoved;

    /// <summary>
    /// Reads saveData.presets directly, so replacing saveData changes what callers see.
    /// </summary>
    public IReadOnlyList<IDSelectionPresetData> UserPresets => saveData.presets;

    [Header("ID Selection State")]
    public IDSelectionSaveData saveData = IDSelectionSaveData.CreateDefault();

    public void EnsureDefaults()
    {
        if (saveData == null)
        {
            saveData = IDSelectionSaveData.CreateDefault();
        }

        // Normalize runs before the empty check, so the seeding decision uses the normalized list.
        saveData.Normalize();

        if (saveData.presets.Count == 0)
        {
            foreach (IDSelectionPresetData defaultPreset in SensorFrameLayout.DefaultPresets)
            {
                // The list stores a new copy of id and mode, while the event and the factory
                // receive the default object itself.
                saveData.presets.Add(new IDSelectionPresetData
                {
                    id = defaultPreset.id,
                    mode = defaultPreset.mode,
                });

                OnPresetAdded?.Invoke(defaultPreset);
                HeatmapSensorManagerFactory.instance?.Create(defaultPreset);
            }
        }
    }

    public bool TryAddUserPreset(IDSelectionPresetData presetData, out string failureReason)
    {
        if (presetData == null)
        {
            failureReason = "추가할 프리셋 데이터가 없습니다.";
            return false;
        }

        // Only ProtoType presets are accepted here; other modes enter only through the defaults.
        if (presetData.mode != WindowMode.ProtoType)
        {
            failureReason = "Ptype 모델만 등록할 수 있습니다.";
            return false;
        }

        if (!presetData.TryValidate(out failureReason))
        {
            return false;
        }

        // Added before the events fire, so listeners already find it in UserPresets.
        saveData.presets.Add(presetData);
        failureReason = string.Empty;

        OnPresetAdded?.Invoke(presetData);
        HeatmapSensorManagerFactory.instance?.Create(presetData);
        return true;
    }

    public bool RemoveUserPreset(IDSelectionPresetData presetData, out string failureReason)
    {
        if (presetData == null)
        {
            failureReason = "Preset data is null";
            return false;
        }

        // A preset that is not in the list fails without raising events or destroying anything.
        if (!saveData.presets.Remove(presetData))
        {
            failureReason = "Preset not found";
            return false;
        }

        failureReason = string.Empty;

        // Listeners run before the factory destroys the manager for this id.
        OnPresetRemoved?.Invoke(presetData);
        HeatmapSensorManagerFactory.instance?.DestroyManager(presetData.id);
        return true;
    }

    private bool IsSelectablePreset(IDSelectionPresetData presetData)
    {
        if (presetData == null)
        {
            return false;
        }

        // True only for a preset currently held in the list.
        return (saveData != null && saveData.presets.Contains(presetData));
    }
}
