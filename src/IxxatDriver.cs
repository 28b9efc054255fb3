/*
 * Adapts the IXXAT VCI native library to CANDriverBase. Initialization calls vciInitialize and
 * opens the first enumerated device. It then starts the CAN controller with the 1 Mbit/s timing
 * pair and opens a channel with exclusive set to true. Each native handle is kept in a field so
 * ResetHandles can close whatever was opened. Send and TryReadFrameCore use only the channel
 * handle, and only classic CAN is set up: an FD request is logged and then ignored.
 */
using System;
using UnityEngine;

/// <summary>
/// Driver for the IXXAT adapter. Init opens the device, control and channel in that order, and
/// ShutdownDriver closes and clears the stored handles.
/// </summary>
public class IxxatDriver : CANDriverBase
{
    private IntPtr deviceHandle = IntPtr.Zero;
    private IntPtr controlHandle = IntPtr.Zero;
    private IntPtr channelHandle = IntPtr.Zero;

    /// <summary>
    /// Reports classic CAN only; TryInitializeNative still proceeds when FD is requested.
    /// </summary>
    public override bool SupportsFdMode => false;

    /// <summary>
    /// Any failure or exception closes what was opened and leaves all three handles zero, so Send
    /// and TryReadFrameCore treat the driver as uninitialized.
    /// </summary>
    protected override bool InitializeDriver(bool useFdMode)
    {
        try
        {
            if (!TryInitializeNative(useFdMode))
            {
                ResetHandles();
                return false;
            }

            Debug.Log("IXXAT 초기화 성공");
            return true;
        }
        catch (Exception e)
        {
            // Also covers exceptions raised by the native calls themselves, such as
            // DllNotFoundException when vcinpl.dll cannot be loaded.
            ResetHandles();
            Debug.LogError($"IXXAT Init 실패: {e}");
            return false;
        }
    }

    private bool TryInitializeNative(bool useFdMode)
    {
        if (useFdMode)
        {
            Debug.LogWarning("IXXAT driver currently uses CAN 2.0 default settings. FD-specific initialization is not implemented.");
        }

        // Each step returns false at its first failed call, leaving later handles zero, and
        // InitializeDriver then closes the earlier ones.
        if (!EnsureSuccess(IxxatNative.vciInitialize(), nameof(IxxatNative.vciInitialize)))
        {
            return false;
        }

        if (!TryOpenDevice(out VCIDEVICEINFO deviceInfo))
        {
            return false;
        }

        // deviceHandle is written straight into the field by the out parameter, so ResetHandles
        // can close it if a later step fails.
        if (!EnsureSuccess(IxxatNative.vciDeviceOpen(ref deviceInfo.VciObjectId, out deviceHandle), "Device Open"))
        {
            return false;
        }

        if (!TryInitializeCanControl())
        {
            return false;
        }

        return TryInitializeChannel();
    }

    private bool TryOpenDevice(out VCIDEVICEINFO deviceInfo)
    {
        deviceInfo = new VCIDEVICEINFO();

        if (!EnsureSuccess(IxxatNative.vciEnumDeviceOpen(out IntPtr enumHandle), "Device Enum Open"))
        {
            return false;
        }

        // Only the first device the enumerator returns is used, and the enumerator is closed
        // before its result is checked, so it is released on both outcomes.
        int nextResult = IxxatNative.vciEnumDeviceNext(enumHandle, ref deviceInfo);
        IxxatNative.vciEnumDeviceClose(enumHandle);

        // A failed call and a record that fails IsValid are both treated as no device.
        if (!EnsureSuccess(nextResult, "Device Enum Next")
            || !deviceInfo.IsValid)
        {
            Debug.LogError("디바이스 없음");
            return false;
        }

        Debug.Log($"IXXAT 디바이스 검색 성공: {deviceInfo}");

        return true;
    }

    private bool TryInitializeCanControl()
    {
        // The controller is opened on channel 0, initialized with the timing pair and started
        // before TryInitializeChannel runs.
        if (!EnsureSuccess(
            IxxatNative.canControlOpen(deviceHandle, IxxatNative.DefaultChannelIndex, out controlHandle),
            "CAN Control Open"))
        {
            return false;
        }

        if (!EnsureSuccess(
            IxxatNative.canControlInitialize(
                controlHandle,
                IxxatNative.DefaultCanMode,
                IxxatNative.OneMbpsBtr0,
                IxxatNative.OneMbpsBtr1),
            "CAN Control Initialize"))
        {
            return false;
        }

        return EnsureSuccess(IxxatNative.canControlStart(controlHandle, true), "CAN Control Start");
    }

    private bool TryInitializeChannel()
    {
        // Receive and transmit queues are given the same size and threshold constants.
        if (!EnsureSuccess(
            IxxatNative.canChannelOpen(deviceHandle, IxxatNative.DefaultChannelIndex, true, out channelHandle),
            "Channel Open"))
        {
            return false;
        }

        if (!EnsureSuccess(
            IxxatNative.canChannelInitialize(
                channelHandle,
                IxxatNative.DefaultQueueSize,
                IxxatNative.DefaultQueueThreshold,
                IxxatNative.DefaultQueueSize,
                IxxatNative.DefaultQueueThreshold),
            "Channel Initialize"))
        {
            return false;
        }

        return EnsureSuccess(IxxatNative.canChannelActivate(channelHandle, true), "Channel Activate");
    }

    /// <summary>
    /// Wraps every native result: on failure it logs the operation name with the raw code, so each
    /// step needs a single call.
    /// </summary>
    private bool EnsureSuccess(int resultCode, string operationName)
    {
        if (IxxatNative.IsSuccess(resultCode))
        {
            return true;
        }

        Debug.LogError($"{operationName} 실패: {resultCode}");
        return false;
    }

    public override void Send(uint id, byte dlc, byte[] data, bool log = true)
    {
        // An empty frame or missing buffer is dropped silently and before the initialization
        // check, so it never triggers the not-initialized warning.
        if (dlc == 0 || data == null)
        {
            return;
        }

        if (channelHandle == IntPtr.Zero)
        {
            Debug.LogWarning("IXXAT 채널이 초기화되기 전에 전송이 요청되었습니다.");

            // log controls only the SpyManager notice; the Debug warning is written either way.
            if (log)
            {
                SpyManager.instance?.Warn(
                    nameof(IxxatDriver),
                    "IXXAT 채널이 초기화되기 전에 전송이 요청되었습니다.");
            }

            return;
        }

        // A failed send is only logged to the console; Send returns nothing that reports it.
        CANMSG msg = CANMSG.Create(id, dlc, data);
        int sendStatus = IxxatNative.canChannelSendMessage(channelHandle, IxxatNative.DefaultTimeoutMilliseconds, ref msg);
        if (!IxxatNative.IsSuccess(sendStatus))
        {
            Debug.LogWarning($"IXXAT 전송 실패: 0x{id:X3}, {sendStatus}");
        }
    }

    protected override ReadLoopResult TryReadFrameCore(out CANFrame frame)
    {
        // This method returns only Success or Retry: an uninitialized channel and a failed read
        // both map to Retry.
        if (channelHandle == IntPtr.Zero)
        {
            frame = default;
            return ReadLoopResult.Retry;
        }

        CANMSG msg;
        int readStatus = IxxatNative.canChannelReadMessage(
            channelHandle,
            IxxatNative.DefaultTimeoutMilliseconds,
            out msg);

        if (!IxxatNative.IsSuccess(readStatus))
        {
            frame = default;
            return ReadLoopResult.Retry;
        }

        // The payload length comes from the message itself, and every received frame is logged to
        // the console.
        int payloadLength = msg.GetPayloadLength();
        Debug.Log($"RX: ID={msg.dwMsgId} DLC={payloadLength}");

        byte[] payload = msg.ToManagedPayload();
        frame = new CANFrame(msg.dwMsgId, payload, payloadLength);
        return ReadLoopResult.Success;
    }

    protected override void ShutdownDriver()
    {
        ResetHandles();
    }

    private void ResetHandles()
    {
        // Closed in reverse order of opening; a handle that was never opened is still zero.
        if (channelHandle != IntPtr.Zero) IxxatNative.canChannelClose(channelHandle);
        if (controlHandle != IntPtr.Zero) IxxatNative.canControlClose(controlHandle);
        if (deviceHandle != IntPtr.Zero) IxxatNative.vciDeviceClose(deviceHandle);

        channelHandle = IntPtr.Zero;
        controlHandle = IntPtr.Zero;
        deviceHandle = IntPtr.Zero;
    }
}
