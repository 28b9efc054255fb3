/// <summary>
/// Mode values fit in one byte, start at one, and reserve 255 for None.
/// </summary>
public enum CANMode : byte
{
    OneByte = 1,
    TwoByteTwoID = 2,
    TwoByteOneID = 3,
    CAN20 = 4,
    None = 255
}
