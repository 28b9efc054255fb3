/*
 * Declares the P/Invoke functions of the IXXAT vcinpl.dll library that IxxatDriver calls. It also
 * holds the fixed channel, timing, queue and timeout values the driver passes to them. Each
 * function returns an int status that IsSuccess compares with 0. Handles come back through out
 * IntPtr parameters, and IxxatDriver later passes them to the matching close function.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Pack = 1 lays out the three 16-byte GUIDs back to back with no padding. Size is the whole
/// 304-byte record the library fills in, so enumeration never writes past this struct.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1, Size = 304)]
public struct VCIDEVICEINFO
{
    public Guid VciObjectId;
    public Guid DeviceClass;
    public Guid UniqueHardwareId;

    public bool IsValid => VciObjectId != Guid.Empty;

    /// <summary>
    /// Uses VciObjectId when UniqueHardwareId is empty, so the result falls back to the object ID.
    /// </summary>
    public Guid PrimaryIdentifier =>
        UniqueHardwareId == Guid.Empty ? VciObjectId : UniqueHardwareId;

    public override string ToString()
    {
        return $"VCI={VciObjectId}, Class={DeviceClass}, HW={UniqueHardwareId}";
    }
}

public static class IxxatNative
{
    private const string LibraryName = "vcinpl.dll";

    public const int SuccessCode = 0;
    public const int DefaultChannelIndex = 0;
    /// <summary>
    /// Passed as the timeout of both the send and the read call.
    /// </summary>
    public const int DefaultTimeoutMilliseconds = 100;
    /// <summary>
    /// Used as both receive and transmit queue size in canChannelInitialize, each with threshold 1.
    /// </summary>
    public const ushort DefaultQueueSize = 1024;
    public const ushort DefaultQueueThreshold = 1;
    /// <summary>
    /// Bit-timing register pair given to canControlInitialize; the names tie it to 1 Mbit/s.
    /// </summary>
    public const byte OneMbpsBtr0 = 0x00;
    public const byte OneMbpsBtr1 = 0x14;
    public const int DefaultCanMode = 1; // standard (11-bit ID) operating mode

    [DllImport(LibraryName)]
    public static extern int vciInitialize();

    [DllImport(LibraryName)]
    public static extern int vciEnumDeviceOpen(out IntPtr handle);

    [DllImport(LibraryName)]
    public static extern int vciEnumDeviceNext(IntPtr handle, ref VCIDEVICEINFO info);

    [DllImport(LibraryName)]
    public static extern int vciEnumDeviceClose(IntPtr handle);

    [DllImport(LibraryName)]
    public static extern int vciDeviceOpen(ref Guid id, out IntPtr deviceHandle);

    [DllImport(LibraryName)]
    public static extern int vciDeviceClose(IntPtr deviceHandle);

    [DllImport(LibraryName)]
    public static extern int canControlOpen(IntPtr deviceHandle, int channel, out IntPtr controlHandle);

    [DllImport(LibraryName)]
    public static extern int canControlInitialize(IntPtr controlHandle, int mode, byte btr0, byte btr1);

    [DllImport(LibraryName)]
    public static extern int canControlClose(IntPtr controlHandle);

    /// <summary>
    /// bool parameters use the default P/Invoke marshalling, a 4-byte Win32 BOOL.
    /// </summary>
    [DllImport(LibraryName)]
    public static extern int canControlStart(IntPtr controlHandle, bool start);

    [DllImport(LibraryName)]
    public static extern int canChannelOpen(
        IntPtr deviceHandle,
        int channel,
        bool exclusive,
        out IntPtr channelHandle);

    [DllImport(LibraryName)]
    public static extern int canChannelInitialize(
        IntPtr channelHandle,
        ushort rxSize,
        ushort rxThreshold,
        ushort txSize,
        ushort txThreshold);

    [DllImport(LibraryName)]
    public static extern int canChannelClose(IntPtr channelHandle);

    [DllImport(LibraryName)]
    public static extern int canChannelActivate(IntPtr channelHandle, bool enable);

    /// <summary>
    /// out CANMSG lets the library fill a struct the caller does not initialize, while the send
    /// call passes the caller's struct by reference.
    /// </summary>
    [DllImport(LibraryName)]
    public static extern int canChannelReadMessage(
        IntPtr channelHandle,
        int timeout,
        out CANMSG msg);

    [DllImport(LibraryName)]
    public static extern int canChannelSendMessage(
        IntPtr channelHandle,
        int timeout,
        ref CANMSG msg);

    public static bool IsSuccess(int resultCode)
    {
        return resultCode == SuccessCode;
    }
}
