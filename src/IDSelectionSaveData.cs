/*
 * Holds the saved CAN ID presets and checks a preset before it is accepted. TryValidate enforces
 * the 29-bit limit and a 0xFF cap for ProtoType mode. It also rejects any overlap with another
 * preset's ID range in IDSelectionManager's save data. Normalize keeps the list non-null and free
 * of null entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class IDSelectionPresetData
{
    [Header("Preset Identity")]
    public uint id;
    public WindowMode mode;

    public bool TryValidate(out string failureReason)
    {
        // 0x1FFFFFFF is the largest 29-bit value.
        if (id > 0x1FFFFFFF)
        {
            failureReason = "CAN ID는 29비트를 초과할 수 없습니다.";
            return false;
        }

        if (mode == WindowMode.ProtoType && id > 0xFF)
        {
            failureReason = "ProtoType CAN ID는 0xFF를 초과할 수 없습니다.";
            return false;
        }

        // The range covers idCount consecutive IDs starting at id; for example, id 0x10 with a
        // count of 4 spans 0x10–0x13.
        uint idCount = SensorFrameLayout.GetIdRangeSize(mode);
        uint rangeStart = id;
        uint rangeEnd = id + idCount - 1;
        // Without a manager instance the overlap check is skipped, and only the two limit checks
        // apply.
        if (IDSelectionManager.instance != null)
        {
            foreach (IDSelectionPresetData existing in IDSelectionManager.instance.saveData.presets)
            {
                // Skipping this preset by reference lets one already in the list be revalidated
                // without clashing with itself.
                if (existing == null || existing == this) continue;

                uint existingCount = SensorFrameLayout.GetIdRangeSize(existing.mode);
                uint existingStart = existing.id;
                uint existingEnd = existing.id + existingCount - 1;

                // Closed ranges overlap when each starts no later than the other ends; an existing
                // 0x12–0x15 overlaps 0x10–0x13 because 0x10 ≤ 0x15 and 0x12 ≤ 0x13.
                if (rangeStart <= existingEnd && existingStart <= rangeEnd)
                {
                    failureReason = string.Format("CAN ID 범위 0x{0:X}~0x{1:X}가 기존 프리셋(0x{2:X}~0x{3:X})과 겹칩니다.",
                        rangeStart, rangeEnd, existingStart, existingEnd);
                    return false;
                }
            }
        }

        failureReason = null;
        return true;
    }
}

[Serializable]
public class IDSelectionSaveData
{
    [Header("Preset Collection")]
    public List<IDSelectionPresetData> presets = new List<IDSelectionPresetData>();

    public void Normalize()
    {
        if (presets == null)
        {
            presets = new List<IDSelectionPresetData>();
        }

        // After this, code can iterate presets without checking each entry for null.
        presets.RemoveAll(preset => preset == null);
    }

    public static IDSelectionSaveData CreateDefault()
    {
        IDSelectionSaveData data = new IDSelectionSaveData();
        data.Normalize();
        return data;
    }
}
