/*
 * Builds and reads the fixed 8-byte classic CAN message struct. Create clamps the DLC to 0–8,
 * always allocates an 8-byte data array and copies only the payload bytes both lengths allow. The
 * read side returns a new array holding only the valid bytes.
 */
using System.Runtime.InteropServices;

/// <summary>
/// 사용하는 CAN 드라이버 구현체의 CANMSG 프레임.
/// 데이터는 표준 CAN 최대 길이인 8바이트로 제한한다.
/// </summary>
public struct CANMSG
{
    public const int MaxDataLength = 8;

    public uint dwTime;
    public uint dwMsgId;
    public byte dlc;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxDataLength)]
    public byte[] data;

    public static CANMSG Create(uint messageId, byte requestedDlc,
        byte[] payload)
    {
        var message = new CANMSG
        {
            dwTime = 0,
            dwMsgId = messageId,
            dlc = (byte)CANDlcUtility.ClampClassicDataLength(requestedDlc),
            data = new byte[MaxDataLength]
        };

        if (payload == null || payload.Length == 0)
        {
            return message;
        }

        // With dlc 8 and a 3-byte payload, 3 bytes are copied and the rest stay zero.
        int copyLength = System.Math.Min(message.dlc, payload.Length);
        System.Array.Copy(payload, message.data, copyLength);
        return message;
    }

    public int GetPayloadLength()
    {
        int managedLength = data?.Length ?? 0;
        // Capping by the array length makes a default struct with null data report 0.
        return System.Math.Min(dlc, managedLength);
    }

    public byte[] ToManagedPayload()
    {
        int length = GetPayloadLength();
        byte[] payload = new byte[length];
        if (length > 0 && data != null)
        {
            System.Array.Copy(data, payload, length);
        }
        return payload;
    }
}
