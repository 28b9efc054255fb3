/*
 * Keeps the user's CAN transmission presets in saveData and tracks which one is selected. Presets
 * are added only after normalization, validation and duplicate checks. SetSelectedPreset accepts
 * only a preset found in the list, and both removal and EnsureDefaults clear a selection that is
 * no longer stored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransmissionManager : Singleton<TransmissionManager>
{
    [Header("Transmission State")]
    public TransmissionSaveData saveData = TransmissionSaveData.CreateDefault();

    private TransmissionPresetData selectedPresetData;

    public IReadOnlyList<TransmissionPresetData> UserPresets => saveData.presets;
    public TransmissionPresetData SelectedPresetData => selectedPresetData;

    protected override void Awake()
    {
        base.Awake();
        EnsureDefaults();
    }

    public void EnsureDefaults()
    {
        if (saveData == null)
        {
            saveData = TransmissionSaveData.CreateDefault();
        }

        saveData.Normalize();

        // CreateDefaultPresets returns an empty array, so an empty list stays empty.
        if (saveData.presets.Count == 0)
        {
            foreach (TransmissionPresetData preset in CreateDefaultPresets())
            {
                saveData.presets.Add(preset);
            }
        }

        if (selectedPresetData != null && !IsSelectablePreset(selectedPresetData))
        {
            selectedPresetData = null;
        }
    }

    /// <summary>
    /// Checks run in order: the null check, then Normalize, which changes the caller's object, then
    /// TryValidate, name uniqueness and payload uniqueness. The preset is appended only if all
    /// pass. Unlike the other entry points, this method does not call EnsureDefaults.
    /// </summary>
    public bool TryAddUserPreset(TransmissionPresetData presetData, out string failureReason)
    {
        if (saveData == null)
        {
            saveData = TransmissionSaveData.CreateDefault();
        }

        if (presetData == null)
        {
            failureReason = "추가할 프리셋 데이터가 없습니다.";
            return false;
        }

        presetData.Normalize();

        if (!presetData.TryValidate(out failureReason))
        {
            return false;
        }

        if (ContainsPresetName(presetData.name))
        {
            failureReason = "Preset 이름이 중복됩니다.";
            return false;
        }

        if (ContainsSamePayload(presetData))
        {
            failureReason = "같은 ID, DLC, data를 가진 Preset이 이미 존재합니다.";
            return false;
        }

        saveData.presets.Add(presetData);
        failureReason = string.Empty;
        return true;
    }

    public bool RemoveUserPreset(TransmissionPresetData presetData, out string failureReason)
    {
        EnsureDefaults();

        if (presetData == null)
        {
            failureReason = "Preset data is null";
            return false;
        }

        // Presets with canDelete set to false are refused before any lookup in the list.
        if (!presetData.canDelete)
        {
            failureReason = "삭제 불가 프리셋";
            return false;
        }

        if (!saveData.presets.Remove(presetData))
        {
            failureReason = "Preset not found";
            return false;
        }

        // A selection pointing at the removed object is dropped, so TryGetSelectedPreset cannot
        // return a preset that is no longer stored.
        if (ReferenceEquals(selectedPresetData, presetData))
        {
            selectedPresetData = null;
        }

        failureReason = string.Empty;
        return true;
    }

    /// <summary>
    /// A preset that is not in the list clears the selection instead of being rejected with an
    /// error.
    /// </summary>
    public void SetSelectedPreset(TransmissionPresetData presetData)
    {
        selectedPresetData = IsSelectablePreset(presetData) ? presetData : null;
    }

    public void ClearSelectedPreset()
    {
        selectedPresetData = null;
    }

    public bool TryGetSelectedPreset(out TransmissionPresetData presetData, out string failureReason)
    {
        EnsureDefaults();
        presetData = selectedPresetData;

        if (presetData == null)
        {
            failureReason = "No preset selected";
            return false;
        }

        // The stored preset is validated again on every call, not only when it was selected.
        if (!presetData.TryValidate(out failureReason))
        {
            return false;
        }

        failureReason = string.Empty;
        return true;
    }

    private bool ContainsPresetName(string presetName)
    {
        foreach (TransmissionPresetData preset in saveData.presets)
        {
            if (preset != null && preset.name == presetName)
            {
                return true;
            }
        }

        return false;
    }

    private bool ContainsSamePayload(TransmissionPresetData candidate)
    {
        foreach (TransmissionPresetData preset in saveData.presets)
        {
            if (preset == null)
            {
                continue;
            }

            // StructuralEqualityComparer compares the data arrays element by element. Two presets
            // with the same id and dlc and data {0x01, 0x02} therefore count as duplicates even
            // when their arrays are different objects.
            if (preset.id == candidate.id &&
                preset.dlc == candidate.dlc &&
                StructuralComparisons.StructuralEqualityComparer.Equals(preset.data, candidate.data))
            {
                return true;
            }
        }

        return false;
    }

    private bool IsSelectablePreset(TransmissionPresetData presetData)
    {
        if (presetData == null)
        {
            return false;
        }

        return saveData != null && saveData.presets.Contains(presetData);
    }

    private static TransmissionPresetData[] CreateDefaultPresets()
    {
        return new TransmissionPresetData[]
        {
        };
    }
}
