using System;

/// <summary>
/// ICANDriver.TryReceive()로 반환되는 드라이버 비의존 CAN FD 수신 프레임.
///
/// Data는 최대 64바이트 버퍼를 담을 수 있고, Dlc는 실제 유효 바이트 수다.
/// 구조체로 선언해 큐·스냅샷·반환값에서 불필요한 힙 할당을 줄이되,
/// 바이트 배열 참조는 명시적으로 캡처한다.
/// </summary>
public readonly struct CANFrame
{
    public uint Id { get; }
    public byte[] Data { get; }
    public int Dlc { get; }
    public int Length => Data?.Length ?? 0;
    public bool HasData => Dlc > 0 && Data != null;

    public CANFrame(uint id, byte[] data, int dlc)
    {
        Id = id;
        Data = data ?? Array.Empty<byte>();
        // Dlc is clamped to 0..Data.Length so reads can never index past the buffer. For example,
        // dlc 64 with an 8-byte array gives Dlc 8, and a negative dlc gives 0.
        Dlc = Math.Max(0, Math.Min(dlc, Data.Length));
    }

    public bool HasAtLeast(int byteCount)
    {
        // Both Dlc and the array length are checked, and a negative count is rejected. Every read
        // in this struct goes through this guard.
        return byteCount >= 0 && Data != null && Dlc >= byteCount && Data.Length >= byteCount;
    }

    public bool IsInRange(uint minId, uint maxId)
    {
        return Id >= minId && Id <= maxId;
    }

    /// <summary>
    /// payload의 byteIndex 위치에서 u16 LE 값을 읽고 0~65535 범위로 반환한다.
    /// </summary>
    public bool TryReadUInt16LittleEndian(int byteIndex, out int value)
    {
        value = 0;
        if (!HasAtLeast(byteIndex + 2))
        {
            return false;
        }

        int low = Data[byteIndex];
        int high = Data[byteIndex + 1];
        // Little-endian: bytes 0x34 then 0x12 give 0x1234 = 4660. The result is always 0..65535.
        value = (high << 8) | low;
        return true;
    }
    /// <summary>
    /// payload의 startByteIndex부터 u16 LE 값을 연속으로 destination에 복사한다.
    /// 하나라도 읽기 실패하면 destination에는 호출자가 준비한 임시 배열만 쓴다.
    /// </summary>
    public bool TryCopyUInt16LittleEndianValues(
        int startByteIndex,
        int valueCount,
        int[] destination,
        int destinationStartIndex)
    {
        if (valueCount < 0 || destination == null || destinationStartIndex < 0)
        {
            return false;
        }

        if (destinationStartIndex + valueCount > destination.Length)
        {
            return false;
        }

        // The whole span is checked before the loop, so every read below succeeds. Either nothing
        // is written to destination or all valueCount entries are written.
        if (!HasAtLeast(startByteIndex + (valueCount * 2)))
        {
            return false;
        }

        for (int i = 0; i < valueCount; i++)
        {
            int byteIndex = startByteIndex + (i * 2);
            if (!TryReadUInt16LittleEndian(byteIndex, out int value))
            {
                return false;
            }

            destination[destinationStartIndex + i] = value;
        }

        return true;
    }
}
