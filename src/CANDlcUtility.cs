/*
 * Converts between CAN payload lengths and DLC codes, clamping to the classic limit of 8 bytes or
 * the FD limit of 64 bytes.
 */
using System;

/// <summary>
/// Classic CAN과 CAN FD DLC 종류를 구분하고,
/// 실제 payload 길이와 DLC 코드 사이의 표준 매핑을 보관한다.
/// </summary>
public static class CANDlcUtility
{
    public const int ClassicMaxDataLength = 8;
    public const int FdMaxDataLength = 64;

    public static int ClampClassicDataLength(int requestedLength)
    {
        return Math.Max(0, Math.Min(requestedLength, ClassicMaxDataLength));
    }

    public static int ClampFdDataLength(int requestedLength)
    {
        return Math.Max(0, Math.Min(requestedLength, FdMaxDataLength));
    }

    /// <summary>
    /// Lengths 0–8 map to themselves. Larger lengths round up to the next FD size, so 10 bytes
    /// gives code 9 (12 bytes) and 33 gives code 14 (48 bytes). A negative length gives 0.
    /// </summary>
    public static byte LengthToFdDlc(int payloadLength)
    {
        int length = ClampFdDataLength(payloadLength);
        if (length <= ClassicMaxDataLength) return (byte)length;
        if (length <= 12) return 9;
        if (length <= 16) return 10;
        if (length <= 20) return 11;
        if (length <= 24) return 12;
        if (length <= 32) return 13;
        if (length <= 48) return 14;
        return 15;
    }

    public static int FdDlcToLength(byte dlc)
    {
        if (dlc <= ClassicMaxDataLength) return dlc;
        // Codes 9–15 expand to the FD sizes, and any code above 15 yields a length of 0.
        return dlc switch
        {
            9 => 12,
            10 => 16,
            11 => 20,
            12 => 24,
            13 => 32,
            14 => 48,
            15 => FdMaxDataLength,
            _ => 0
        };
    }
}
