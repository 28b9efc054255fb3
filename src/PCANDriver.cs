/*
 * Adapts PCAN-Basic to CANDriverBase on the first USB channel. It runs either classic CAN at 1
 * Mbit/s or CAN FD with a bit-rate string from CANFDSettings. InitializeDriver stores the chosen
 * mode in isFdMode, and Send and TryReadFrameCore branch on that flag to pick the classic or FD
 * message types. Reads turn PCAN status flags into ReadLoopResult values, and ShutdownDriver
 * uninitializes the channel.
 */
using System;
using Peak.Can.Basic;
using UnityEngine;

public class PCANDriver : CANDriverBase
{
    public const TPCANHandle PCANChannel = TPCANHandle.PCAN_USBBUS1;

    private readonly CANFDSettings connectionSettings;
    private readonly TPCANHandle handle = PCANChannel;
    /// <summary>
    /// Set only by InitializeDriver; until it runs, sends and reads take the classic path.
    /// </summary>
    private bool isFdMode;

    public PCANDriver(CANFDSettings connectionSettings)
    {
        // A null argument falls back to the default settings, so connectionSettings is never null.
        this.connectionSettings = connectionSettings ?? CANFDSettings.CreateDefault();
    }

    public override bool SupportsFdMode => true;

    protected override bool InitializeDriver(bool useFdMode)
    {
        isFdMode = useFdMode;

        TPCANStatus status = InitializeChannel();
        if (status == TPCANStatus.PCAN_ERROR_OK)
        {
            return true;
        }

        Debug.LogError($"PCAN 초기화 실패: {status}");
        return false;
    }

    private TPCANStatus InitializeChannel()
    {
        if (isFdMode)
        {
            string fdSettings = connectionSettings.ToFDString();
            Debug.Log($"PCAN FD 설정 적용: {fdSettings}");
            return PCANBasic.InitializeFD(handle, fdSettings);
        }

        return PCANBasic.Initialize(handle, TPCANBaudrate.PCAN_BAUD_1M);
    }

    public override void Send(uint id, byte dlc, byte[] data, bool log = true)
    {
        // Any status other than OK stops the send, including bus error states and not only an
        // uninitialized channel.
        TPCANStatus state = PCANBasic.GetStatus(handle);
        if (state != TPCANStatus.PCAN_ERROR_OK)
        {
            Debug.LogWarning("PCAN 채널이 준비되지 않았습니다. 전송을 시도하기 전에 연결 설정을 확인하세요.");

            if (log)
            {
                SpyManager.instance?.Warn(
                    nameof(PCANDriver),
                    "PCAN 채널이 준비되지 않았습니다.\n전송을 시도하기 전에 연결 설정을 확인하세요.");
            }

            return;
        }

        // Checked after the status, so an empty send on an unready channel still warns.
        if (data == null || dlc == 0)
        {
            return;
        }

        if (isFdMode)
        {
            SendFd(id, dlc, data);
        }
        else
        {
            SendStandard(id, dlc, data);
        }
    }

    private void SendFd(uint id, byte dlc, byte[] data)
    {
        // The length is the smaller of dlc and the buffer size, passed through ClampFdDataLength;
        // with dlc 12 and a 10-byte buffer it starts from 10.
        int payloadLength = CANDlcUtility.ClampFdDataLength(Math.Min(dlc, data.Length));
        TPCANMsgFD msg = new TPCANMsgFD
        {
            ID = id,
            MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD | TPCANMessageType.PCAN_MESSAGE_FD,
            DLC = CANDlcUtility.LengthToFdDlc(payloadLength),
            DATA = new byte[CANDlcUtility.FdMaxDataLength]
        };

        Array.Copy(data, msg.DATA, payloadLength);

        TPCANStatus status = PCANBasic.WriteFD(handle, ref msg);
        if (status != TPCANStatus.PCAN_ERROR_OK)
        {
            Debug.LogWarning($"PCAN CAN FD 전송 실패: 0x{id:X3}, {status}");
        }
    }

    private void SendStandard(uint id, byte dlc, byte[] data)
    {
        // Classic messages store the byte count directly in LEN, so dlc 8 with a 3-byte buffer
        // sends 3 bytes.
        byte payloadLength = (byte)CANDlcUtility.ClampClassicDataLength(Math.Min(dlc, data.Length));
        TPCANMsg msg = new TPCANMsg
        {
            ID = id,
            MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD,
            LEN = payloadLength,
            DATA = new byte[CANDlcUtility.ClassicMaxDataLength]
        };

        Array.Copy(data, msg.DATA, payloadLength);

        TPCANStatus status = PCANBasic.Write(handle, ref msg);
        if (status != TPCANStatus.PCAN_ERROR_OK)
        {
            Debug.LogWarning($"PCAN CAN 전송 실패: 0x{id:X3}, {status}");
        }
    }

    protected override ReadLoopResult TryReadFrameCore(out CANFrame frame)
    {
        if (isFdMode)
        {
            return TryReadFdFrame(out frame);
        }

        return TryReadStandardFrame(out frame);
    }

    private ReadLoopResult TryReadFdFrame(out CANFrame frame)
    {
        TPCANMsgFD receivedMessage = default;
        TPCANTimestamp timestamp = default;
        TPCANStatus status = PCANBasic.ReadFD(handle, ref receivedMessage, ref timestamp);

        if (status == TPCANStatus.PCAN_ERROR_OK)
        {
            frame = ConvertFd(receivedMessage);
            return ReadLoopResult.Success;
        }

        frame = default;
        return ClassifyReadStatus(status);
    }

    private ReadLoopResult TryReadStandardFrame(out CANFrame frame)
    {
        TPCANMsg receivedMessage = default;
        TPCANTimestamp timestamp = default;
        TPCANStatus status = PCANBasic.Read(handle, ref receivedMessage, ref timestamp);

        if (status == TPCANStatus.PCAN_ERROR_OK)
        {
            frame = ConvertStandard(receivedMessage);
            return ReadLoopResult.Success;
        }

        frame = default;
        return ClassifyReadStatus(status);
    }

    private ReadLoopResult ClassifyReadStatus(TPCANStatus status)
    {
        // Tested first, so a status that also carries one of the queue or bus flags still returns
        // Idle.
        if ((status & TPCANStatus.PCAN_ERROR_OVERRUN) != 0)
        {
            return ReadLoopResult.Idle;
        }

        // An empty receive queue, queue overruns, a full transmit queue, and heavy or passive bus
        // states retry without logging; any other error is logged and also retried.
        if ((status & (TPCANStatus.PCAN_ERROR_QRCVEMPTY
            | TPCANStatus.PCAN_ERROR_QOVERRUN
            | TPCANStatus.PCAN_ERROR_QXMTFULL
            | TPCANStatus.PCAN_ERROR_BUSHEAVY
            | TPCANStatus.PCAN_ERROR_BUSPASSIVE)) != 0)
        {
            return ReadLoopResult.Retry;
        }

        Debug.LogWarning($"PCAN 읽기 실패: {status}");
        return ReadLoopResult.Retry;
    }

    private CANFrame ConvertStandard(TPCANMsg msg)
    {
        // The copy is trimmed to LEN, so the frame's array holds only the received bytes.
        byte[] data = new byte[msg.LEN];
        Array.Copy(msg.DATA, data, msg.LEN);
        return new CANFrame(msg.ID, data, msg.LEN);
    }

    private CANFrame ConvertFd(TPCANMsgFD msg)
    {
        // The DLC code is converted back to a byte count before copying.
        int length = CANDlcUtility.FdDlcToLength(msg.DLC);
        byte[] data = new byte[length];
        Array.Copy(msg.DATA, data, length);
        return new CANFrame(msg.ID, data, length);
    }

    protected override void ShutdownDriver()
    {
        // handle is the fixed PCANChannel constant, so this call runs whether or not
        // initialization succeeded.
        PCANBasic.Uninitialize(handle);
    }
}
