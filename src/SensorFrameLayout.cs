/*
 * Holds per-WindowMode tables of CAN frame layouts and answers queries against them. The tables
 * give the default base ID, how many consecutive IDs a device occupies, how many 16-bit values it
 * sends, how those values split across frames in each transfer mode, and where the temperature
 * sits. Every query keyed by a base ID first resolves the mode by scanning the active presets for
 * the first matching id. An unresolved ID falls back to Index-sized counts, null, false or 0.
 * Static initializers read earlier tables and run in textual order, so reordering declarations
 * breaks type initialization.
 */
using System.Collections.Generic;

/// <summary>
/// 기본 Base ID, 프레임으로 점유되는 Base ID 범위, 프레임별 u16 개수와
/// 온도 위치를 보관하는 frame layout의 유일한 기준이다.
/// </summary>
public static class SensorFrameLayout
{
    public const uint DefaultBaseId = 1u;
    /// <summary>
    /// Byte offsets below are value counts × 2, one 16-bit little-endian word per value.
    /// </summary>
    public const int BytesPerValue = 2;
    public const int UnifiedValueCount = 36;

    public static readonly Dictionary<WindowMode, uint> DefaultBaseIdByMode = new Dictionary<WindowMode, uint>
    {
        [WindowMode.ProtoType] = 0x1U,
        [WindowMode.Index] = 0x240U,
        [WindowMode.Thumb] = 0x250U,
        [WindowMode.Gripper] = 0x270U
    };

    /// <summary>
    /// 이 전송 방식이 One ID에서 점유하는 연속 CAN ID 개수다.
    /// </summary>
    public static readonly Dictionary<WindowMode, uint> IdRangeSizeByMode = new Dictionary<WindowMode, uint>
    {
        [WindowMode.ProtoType] = 2U,
        [WindowMode.Index] = 10U,
        [WindowMode.Thumb] = 10U,
        [WindowMode.Gripper] = 6U
    };

    /// <summary>
    /// Total 16-bit values per mode. A base ID that resolves to no mode gets 36.
    /// </summary>
    public static readonly Dictionary<WindowMode, int> SensorValueCounts = new Dictionary<WindowMode, int>
    {
        [WindowMode.ProtoType] = 7,
        [WindowMode.Index] = UnifiedValueCount,
        [WindowMode.Thumb] = UnifiedValueCount,
        [WindowMode.Gripper] = 21
    };

    /// <summary>
    /// In two-ID transfer the Base ID frame carries this many values and Base ID+1 carries the next
    /// table's. Each pair sums to the mode's total: 4+3, 18+18 and 10+11.
    /// </summary>
    public static readonly Dictionary<WindowMode, int> TwoByteTwoIdFirstFrameValueCounts = new Dictionary<WindowMode, int>
    {
        [WindowMode.ProtoType] = 4,
        [WindowMode.Index] = 18,
        [WindowMode.Thumb] = 18,
        [WindowMode.Gripper] = 10
    };

    public static readonly Dictionary<WindowMode, int> TwoByteTwoIdSecondFrameValueCounts = new Dictionary<WindowMode, int>
    {
        [WindowMode.ProtoType] = 3,
        [WindowMode.Index] = 18,
        [WindowMode.Thumb] = 18,
        [WindowMode.Gripper] = 11
    };

    /// <summary>
    /// CAN 2.0 전송에서 프레임별로 담기는 u16 값 개수.
    /// 프로토타입 모드는 4개, 3개로 나뉜 두 프레임을 사용한다.
    /// </summary>
    public static readonly Dictionary<WindowMode, int[]> Can20ValueCountsByMode = new Dictionary<WindowMode, int[]>
    {
        [WindowMode.ProtoType] = new[] { 4, 3 },
        [WindowMode.Index] = CreateRepeatedValueCountsWithSuffix(9, 4, 0),
        [WindowMode.Thumb] = CreateRepeatedValueCountsWithSuffix(9, 4, 0),
        [WindowMode.Gripper] = CreateRepeatedValueCountsWithSuffix(5, 4, 1)
    };

    /// <summary>
    /// Every mode is true here, so HasDedicatedTemperature is false only when the base ID resolves
    /// to no mode.
    /// </summary>
    public static readonly Dictionary<WindowMode, bool> HasDedicatedTemperatureByMode = new Dictionary<WindowMode, bool>
    {
        [WindowMode.ProtoType] = true,
        [WindowMode.Index] = true,
        [WindowMode.Thumb] = true,
        [WindowMode.Gripper] = true
    };

    /// <summary>
    /// In one-byte transfer each value takes one byte, so the temperature byte follows the values
    /// at index = value count (Index 36, Gripper 21).
    /// </summary>
    public static readonly Dictionary<WindowMode, int?> OneByteTemperatureByteIndices = new Dictionary<WindowMode, int?>
    {
        [WindowMode.ProtoType] = null,
        [WindowMode.Index] = SensorValueCounts[WindowMode.Index],
        [WindowMode.Thumb] = SensorValueCounts[WindowMode.Thumb],
        [WindowMode.Gripper] = SensorValueCounts[WindowMode.Gripper]
    };

    /// <summary>
    /// Temperature follows the second two-ID frame's values: ProtoType 3 × 2 = 6, Index and Thumb
    /// 18 × 2 = 36, Gripper 11 × 2 = 22.
    /// </summary>
    public static readonly Dictionary<WindowMode, int?> TwoByteTwoIdTemperatureByteIndices = new Dictionary<WindowMode, int?>
    {
        [WindowMode.ProtoType] = TwoByteTwoIdSecondFrameValueCounts[WindowMode.ProtoType] * BytesPerValue,
        [WindowMode.Index] = TwoByteTwoIdSecondFrameValueCounts[WindowMode.Index] * BytesPerValue,
        [WindowMode.Thumb] = TwoByteTwoIdSecondFrameValueCounts[WindowMode.Thumb] * BytesPerValue,
        [WindowMode.Gripper] = TwoByteTwoIdSecondFrameValueCounts[WindowMode.Gripper] * BytesPerValue
    };

    /// <summary>
    /// Only Gripper has temperature in one-ID two-byte transfer, at byte 21 × 2 = 42. The null
    /// entries make HasTemperature false for the other modes.
    /// </summary>
    public static readonly Dictionary<WindowMode, int?> TwoByteOneIdTemperatureByteIndices = new Dictionary<WindowMode, int?>
    {
        [WindowMode.ProtoType] = null,
        [WindowMode.Index] = null,
        [WindowMode.Thumb] = null,
        [WindowMode.Gripper] = SensorValueCounts[WindowMode.Gripper] * BytesPerValue
    };

    /// <summary>
    /// Temperature is in the last CAN 2.0 frame. Index and Thumb use ten frames (nine of 4 values,
    /// then 0), giving index 9. Gripper uses six frames (five of 4, then 1), giving index 5.
    /// </summary>
    public static readonly Dictionary<WindowMode, int?> Can20TemperatureFrameIndices = new Dictionary<WindowMode, int?>
    {
        [WindowMode.ProtoType] = null,
        [WindowMode.Index] = Can20ValueCountsByMode[WindowMode.Index].Length - 1,
        [WindowMode.Thumb] = Can20ValueCountsByMode[WindowMode.Thumb].Length - 1,
        [WindowMode.Gripper] = Can20ValueCountsByMode[WindowMode.Gripper].Length - 1
    };

    /// <summary>
    /// This is the offset inside that last frame. It is 0 for Index and Thumb because their last
    /// frame carries no values, and 1 × 2 = 2 for Gripper.
    /// </summary>
    public static readonly Dictionary<WindowMode, int?> Can20TemperatureByteIndices = new Dictionary<WindowMode, int?>
    {
        [WindowMode.ProtoType] = null,
        [WindowMode.Index] = 0,
        [WindowMode.Thumb] = 0,
        [WindowMode.Gripper] = Can20ValueCountsByMode[WindowMode.Gripper][Can20ValueCountsByMode[WindowMode.Gripper].Length - 1] * BytesPerValue
    };

    /// <summary>
    /// These are the sensor positions reported as unused in one-ID two-byte transfer: four for
    /// Index and Thumb, none for the other modes.
    /// </summary>
    private static readonly Dictionary<WindowMode, HashSet<int>> UnusedTwoByteOneIdIndices =
        new Dictionary<WindowMode, HashSet<int>>
        {
            [WindowMode.ProtoType] = new HashSet<int>(),
            [WindowMode.Index] = new HashSet<int> { 8, 10, 12, 14 },
            [WindowMode.Thumb] = new HashSet<int> { 8, 10, 12, 14 },
            [WindowMode.Gripper] = new HashSet<int>()
        };

    /// <summary>
    /// 저장된 프리셋이 없을 때 사용하는 기본 프리셋.
    /// </summary>
    public static readonly IDSelectionPresetData[] DefaultPresets = new[]
    {
        new IDSelectionPresetData { id = DefaultBaseIdByMode[WindowMode.ProtoType], mode = WindowMode.ProtoType }
    };

    /// <summary>
    /// Returns the saved list itself when it exists and is non-empty, otherwise DefaultPresets. An
    /// empty save therefore behaves like no save.
    /// </summary>
    private static IReadOnlyList<IDSelectionPresetData> GetActivePresets()
    {
        List<IDSelectionPresetData> saved = IDSelectionManager.instance?.saveData?.presets;
        if (saved != null && saved.Count > 0)
        {
            return saved;
        }

        return DefaultPresets;
    }

    /// <summary>
    /// Builds a new array on every read, in preset order, with duplicates kept.
    /// </summary>
    public static uint[] SupportedBaseIds
    {
        get
        {
            IReadOnlyList<IDSelectionPresetData> presets = GetActivePresets();
            uint[] ids = new uint[presets.Count];
            for (int i = 0; i < presets.Count; i++)
            {
                ids[i] = presets[i].id;
            }
            return ids;
        }
    }

    public static uint GetDefaultBaseId(WindowMode mode)
    {
        return DefaultBaseIdByMode.TryGetValue(mode, out uint id) ? id : DefaultBaseId;
    }

    /// <summary>
    /// If several presets share a mode, the first wins. With no match, the mode's default base ID
    /// is returned.
    /// </summary>
    public static uint GetConfiguredBaseId(WindowMode mode)
    {
        foreach (IDSelectionPresetData preset in GetActivePresets())
        {
            if (preset != null && preset.mode == mode)
            {
                return preset.id;
            }
        }

        return GetDefaultBaseId(mode);
    }

    /// <summary>
    /// A mode without an entry occupies a single ID, so TryGetBaseId then matches only the base ID
    /// itself.
    /// </summary>
    public static uint GetIdRangeSize(WindowMode mode)
    {
        return IdRangeSizeByMode.TryGetValue(mode, out uint size) ? size : 1u;
    }

    /// <summary>
    /// 프로토타입 모드의 Base ID는 항상 2바이트 2-ID 방식으로 해석한다.
    /// 프로토타입 판정을 이 레이아웃 소유 클래스에 한곳에서만 둔다.
    /// </summary>
    public static bool IsAlwaysTwoByteTwoId(uint baseId)
    {
        // An ID that no preset lists returns false even if it equals the ProtoType default 0x1.
        return TryGetWindowMode(baseId, out WindowMode mode) && mode == WindowMode.ProtoType;
    }

    /// <summary>
    /// Unity main-thread 전용 helper다. 백그라운드 드라이버 스레드에서는
    /// GetActivePresets()가 Unity 오브젝트·싱글톤을 건드리므로 호출하면 안 된다.
    /// </summary>
    public static bool TryGetWindowMode(uint baseId, out WindowMode mode)
    {
        // If duplicate ids carry different modes, the earlier preset decides.
        foreach (IDSelectionPresetData preset in GetActivePresets())
        {
            if (preset != null && preset.id == baseId)
            {
                mode = preset.mode;
                return true;
            }
        }

        // Index is written only to satisfy the out parameter. Callers must check the return value.
        mode = WindowMode.Index;
        return false;
    }

    /// <summary>
    /// Unity main-thread 전용 helper다. 백그라운드 수신 판정에는 쓰지 않는다.
    /// </summary>
    public static bool TryGetBaseId(uint frameId, out uint baseId)
    {
        foreach (IDSelectionPresetData preset in GetActivePresets())
        {
            if (preset == null)
            {
                continue;
            }

            // A frame matches when it lies in [id, id + size − 1]. For example, Index at 0x240
            // with size 10 covers 0x240–0x249. Overlapping ranges resolve to the earlier preset.
            uint size = GetIdRangeSize(preset.mode);
            if (frameId >= preset.id && frameId <= preset.id + size - 1U)
            {
                baseId = preset.id;
                return true;
            }
        }

        baseId = 0;
        return false;
    }

    /// <summary>
    /// Unity main-thread helper다. frameId가 Base ID 또는 Base ID+1인 프리셋을 찾는다.
    /// </summary>
    public static bool TryGetTwoIdBaseId(uint frameId, out uint baseId)
    {
        // Unlike TryGetBaseId, this ignores the range size, so an Index preset at 0x240 matches
        // only 0x240 and 0x241.
        foreach (IDSelectionPresetData preset in GetActivePresets())
        {
            if (preset == null)
            {
                continue;
            }

            if (frameId == preset.id || frameId == preset.id + 1U)
            {
                baseId = preset.id;
                return true;
            }
        }

        baseId = 0;
        return false;
    }

    public static int GetSensorValueCount(uint baseId)
    {
        if (!TryGetWindowMode(baseId, out WindowMode mode))
        {
            return UnifiedValueCount;
        }

        return SensorValueCounts.TryGetValue(mode, out int count) ? count : UnifiedValueCount;
    }

    public static int GetTwoIdFirstFrameValueCount(uint baseId)
    {
        if (!TryGetWindowMode(baseId, out WindowMode mode))
        {
            return 18;
        }

        return TwoByteTwoIdFirstFrameValueCounts.TryGetValue(mode, out int count) ? count : 18;
    }

    public static int GetTwoIdSecondFrameValueCount(uint baseId)
    {
        if (!TryGetWindowMode(baseId, out WindowMode mode))
        {
            return 18;
        }

        return TwoByteTwoIdSecondFrameValueCounts.TryGetValue(mode, out int count) ? count : 18;
    }

    /// <summary>
    /// Returns a clone, so a caller's edits never reach the shared table. An unresolved ID gets the
    /// ten-frame Index layout.
    /// </summary>
    public static int[] GetCan20ValueCounts(uint baseId)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && Can20ValueCountsByMode.TryGetValue(mode, out int[] counts)
            ? (int[])counts.Clone()
            : (int[])Can20ValueCountsByMode[WindowMode.Index].Clone();
    }

    /// <summary>
    /// The count includes a trailing frame with no values, for example 10 for Index.
    /// </summary>
    public static int GetCan20FrameCount(uint baseId)
    {
        return GetCan20ValueCounts(baseId).Length;
    }

    /// <summary>
    /// Checks for a non-null entry in the chosen transfer mode's table. ProtoType has one only in
    /// TwoByteTwoID, Index and Thumb in all but TwoByteOneID, and Gripper in all four. Unresolved
    /// IDs and other CANMode values give false.
    /// </summary>
    public static bool HasTemperature(uint baseId, CANMode mode)
    {
        if (!TryGetWindowMode(baseId, out WindowMode windowMode))
        {
            return false;
        }

        switch (mode)
        {
            case CANMode.OneByte:
                return OneByteTemperatureByteIndices.TryGetValue(windowMode, out int? oneByteIndex) && oneByteIndex.HasValue;
            case CANMode.TwoByteOneID:
                return TwoByteOneIdTemperatureByteIndices.TryGetValue(windowMode, out int? oneIdIndex) && oneIdIndex.HasValue;
            case CANMode.TwoByteTwoID:
                return TwoByteTwoIdTemperatureByteIndices.TryGetValue(windowMode, out int? twoIdIndex) && twoIdIndex.HasValue;
            case CANMode.CAN20:
                return Can20TemperatureFrameIndices.TryGetValue(windowMode, out int? frameIndex) && frameIndex.HasValue;
            default:
                return false;
        }
    }

    public static bool HasDedicatedTemperature(uint baseId)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && HasDedicatedTemperatureByMode.TryGetValue(mode, out bool hasTemperature)
            && hasTemperature;
    }

    /// <summary>
    /// This and the following index getters return null both for an unresolved ID and for a mode
    /// without temperature in that layout.
    /// </summary>
    public static int? GetOneByteTemperatureByteIndex(uint baseId)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && OneByteTemperatureByteIndices.TryGetValue(mode, out int? index)
            ? index
            : null;
    }

    public static int? GetTwoByteTwoIdTemperatureByteIndex(uint baseId)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && TwoByteTwoIdTemperatureByteIndices.TryGetValue(mode, out int? index)
            ? index
            : null;
    }

    public static int? GetTwoByteOneIdTemperatureByteIndex(uint baseId)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && TwoByteOneIdTemperatureByteIndices.TryGetValue(mode, out int? index)
            ? index
            : null;
    }

    public static int? GetCan20TemperatureFrameIndex(uint baseId)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && Can20TemperatureFrameIndices.TryGetValue(mode, out int? index)
            ? index
            : null;
    }

    public static int? GetCan20TemperatureByteIndex(uint baseId)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && Can20TemperatureByteIndices.TryGetValue(mode, out int? index)
            ? index
            : null;
    }

    public static int GetUnusedTwoByteOneIdCount(uint baseId)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && UnusedTwoByteOneIdIndices.TryGetValue(mode, out HashSet<int> indices)
            ? indices.Count
            : 0;
    }

    public static bool IsUnusedTwoByteOneIdIndex(uint baseId, int sensorIndex)
    {
        return TryGetWindowMode(baseId, out WindowMode mode)
            && UnusedTwoByteOneIdIndices.TryGetValue(mode, out HashSet<int> indices)
            && indices.Contains(sensorIndex);
    }

    /// <summary>
    /// Returns frameCount copies of valueCount followed by one suffix entry. For example, (5, 4, 1)
    /// gives [4, 4, 4, 4, 4, 1], which is 21 Gripper values in six frames.
    /// </summary>
    private static int[] CreateRepeatedValueCountsWithSuffix(int frameCount, int valueCount, int suffixValue)
    {
        int[] counts = new int[frameCount + 1];
        for (int i = 0; i < frameCount; i++)
        {
            counts[i] = valueCount;
        }
        counts[frameCount] = suffixValue;
        return counts;
    }
}
