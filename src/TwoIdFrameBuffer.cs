using UnityEngine;

/// <summary>
/// Base ID와 Base ID+1 프레임을 한 번의 수신으로 처리할 수 없는 2-ID 모드를
/// 시간순으로 완성하는 16비트 CAN 전용 상태 저장소다.
///
/// baseId는 CAN에서 수신한 중복 없는 현재 Base ID여야 한다.
/// </summary>
public sealed class TwoIdFrameBuffer
{
    private readonly uint baseId;
    private readonly int totalValueCount;
    private readonly int firstFrameValueCount;
    private readonly int secondFrameValueCount;
    private readonly int? secondFrameTemperatureByteIndex;
    private readonly int[] values;
    private bool hasFirst;
    private bool hasSecond;
    private int? pendingTemperature;

    public float LastUpdateTime { get; private set; }

    public TwoIdFrameBuffer(uint baseId = SensorFrameLayout.DefaultBaseId)
    {
        this.baseId = baseId;
        // Counts and the temperature offset are fixed at construction and go through the preset
        // lookup. Construct on the main thread, and build a new buffer after presets change.
        totalValueCount = Mathf.Max(0, SensorFrameLayout.GetSensorValueCount(baseId));
        firstFrameValueCount = Mathf.Max(0, SensorFrameLayout.GetTwoIdFirstFrameValueCount(baseId));
        secondFrameValueCount = Mathf.Max(0, SensorFrameLayout.GetTwoIdSecondFrameValueCount(baseId));
        secondFrameTemperatureByteIndex = SensorFrameLayout.GetTwoByteTwoIdTemperatureByteIndex(baseId);
        values = new int[totalValueCount];
    }

    /// <summary>
    /// 한 쌍이 완성될 때만 true를 반환하고 16비트 값 배열과 온도 후보를 출력한다.
    /// frame이 현재 설정의 Base ID 또는 +1이 아니거나 자신의 u16 섹션을
    /// 모두 포함하지 않으면 어떤 상태도 바꾸지 않는다.
    /// </summary>
    public bool TryStoreFrame(CANFrame frame, float updateTime, out int[] completedValues, out int? completedTemperature)
    {
        completedValues = null;
        completedTemperature = null;

        bool isFirstFrame = frame.Id == baseId;
        bool isSecondFrame = frame.Id == baseId + 1U;
        if (!isFirstFrame && !isSecondFrame)
        {
            return false;
        }

        int expectedValueCount = isFirstFrame ? firstFrameValueCount : secondFrameValueCount;
        int requiredLength = expectedValueCount * SensorFrameLayout.BytesPerValue;
        // Only the value section is required here. A frame too short to hold the temperature is
        // still accepted.
        if (!frame.HasAtLeast(requiredLength))
        {
            return false;
        }

        int targetStartIndex = isFirstFrame ? 0 : firstFrameValueCount;
        // section의 값을 모두 파싱하지 못하면 해당 프레임을 무시한다.
        // 완전히 파싱한 경우에만 정확히 하나의 프레임 상태를 갱신한다.
        if (!frame.TryCopyUInt16LittleEndianValues(0, expectedValueCount, values, targetStartIndex))
        {
            return false;
        }

        // Temperature comes only from the second frame. If it cannot be read, the earlier pending
        // value is kept.
        if (!isFirstFrame && secondFrameTemperatureByteIndex.HasValue
            && frame.TryReadUInt16LittleEndian(secondFrameTemperatureByteIndex.Value, out int temperature))
        {
            pendingTemperature = temperature;
        }

        // 정확히 하나의 Base ID/Base ID+1 프레임만 갱신하며, 다른 frame의 값은
        // 기존 상태를 보존한다. 값 파싱이 실패하면 어떤 상태도 갱신하지 않는다.
        if (isFirstFrame)
        {
            hasFirst = true;
        }
        else
        {
            hasSecond = true;
        }

        LastUpdateTime = updateTime;

        // The halves may arrive in either order. A repeated half overwrites its own section before
        // the pair completes.
        if (!hasFirst || !hasSecond)
        {
            return false;
        }

        // A fresh copy is handed out because values is reused for the next pair. Reset does not
        // clear it, but both halves must arrive again before it is read.
        completedValues = new int[totalValueCount];
        System.Array.Copy(values, completedValues, totalValueCount);
        completedTemperature = pendingTemperature;
        Reset();
        return true;
    }

    public void ResetIfTimedOut(float currentTime, float timeout)
    {
        // Nothing times out while no half is pending. The elapsed time must strictly exceed
        // timeout.
        if (!hasFirst && !hasSecond)
        {
            return;
        }

        if (currentTime - LastUpdateTime > timeout)
        {
            Reset();
        }
    }

    public void Reset()
    {
        hasFirst = false;
        hasSecond = false;
        LastUpdateTime = 0f;
        pendingTemperature = null;
    }
}
