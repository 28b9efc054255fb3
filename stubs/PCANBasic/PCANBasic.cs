// Stand-in for PEAK's PCAN-Basic API and one PCAN-USB adapter on PCAN_USBBUS1, shaped as Program calls it.
// The bus is two files: frames listed in the file named by PCAN_RX_FILE (one a line: hex ID, then the data
// bytes in hex; '#' starts a comment) are queued when the channel opens, and lines appended to it later
// arrive as they are written; every frame written is appended to the file named by PCAN_TX_FILE as
// "ID byte-count data...".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Peak.Can.Basic
{
    public enum TPCANHandle : ushort
    {
        PCAN_USBBUS1 = 0x51
    }

    [Flags]
    public enum TPCANStatus : uint
    {
        PCAN_ERROR_OK = 0,
        PCAN_ERROR_XMTFULL = 1 << 0,
        PCAN_ERROR_OVERRUN = 1 << 1,
        PCAN_ERROR_BUSLIGHT = 1 << 2,
        PCAN_ERROR_BUSHEAVY = 1 << 3,
        PCAN_ERROR_BUSOFF = 1 << 4,
        PCAN_ERROR_QRCVEMPTY = 1 << 5,
        PCAN_ERROR_QOVERRUN = 1 << 6,
        PCAN_ERROR_QXMTFULL = 1 << 7,
        /// <summary>
        /// The last three codes have other numbers than in PCAN-Basic, so only their names match
        /// the real API.
        /// </summary>
        PCAN_ERROR_BUSPASSIVE = 1 << 8,
        PCAN_ERROR_INITIALIZE = 1 << 9,
        PCAN_ERROR_ILLPARAMVAL = 1 << 10
    }

    [Flags]
    public enum TPCANMessageType : byte
    {
        PCAN_MESSAGE_STANDARD = 0,
        PCAN_MESSAGE_FD = 1 << 2
    }

    public enum TPCANBaudrate : ushort
    {
        PCAN_BAUD_1M = 1000
    }

    public struct TPCANMsg
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
        public byte LEN;
        public byte[] DATA;
    }

    public struct TPCANMsgFD
    {
        public uint ID;
        public TPCANMessageType MSGTYPE;
        public byte DLC;
        public byte[] DATA;
    }

    public struct TPCANTimestamp
    {
        public uint millis;
    }

    public static class PCANBasic
    {
        private static readonly string[] FdTimingKeys =
            { "f_clock", "nom_brp", "nom_tseg1", "nom_tseg2", "nom_sjw", "data_brp", "data_tseg1", "data_tseg2", "data_sjw" };
        private static readonly int[] FdLengths = { 0, 1, 2, 3, 4, 5, 6, 7, 8, 12, 16, 20, 24, 32, 48, 64 };

        private static readonly object busLock = new object();
        private static readonly Queue<(uint id, byte[] data)> received = new Queue<(uint, byte[])>();
        private static bool open;
        private static string rxPath;
        private static long rxOffset;

        /// <summary>
        /// The baud rate is ignored, and PCAN_BAUD_1M does not hold PCAN-Basic's code for it; the
        /// real call configures the bus timing.
        /// </summary>
        public static TPCANStatus Initialize(TPCANHandle channel, TPCANBaudrate baudrate) => Open(channel);

        /// <summary>The bit timing is "key=value" pairs, comma separated; each timing key must be a number.</summary>
        public static TPCANStatus InitializeFD(TPCANHandle channel, string bitrateFD)
        {
            var pairs = (bitrateFD ?? string.Empty).Split(',')
                .Select(part => part.Split('='))
                .Where(kv => kv.Length == 2)
                .GroupBy(kv => kv[0].Trim())
                .ToDictionary(g => g.Key, g => g.Last()[1].Trim());
            // The real API also accepts f_clock_mhz in place of f_clock; this check rejects it,
            // and the timings are never applied.
            foreach (string key in FdTimingKeys)
                if (!pairs.TryGetValue(key, out string text) || !uint.TryParse(text, out _))
                    return TPCANStatus.PCAN_ERROR_ILLPARAMVAL;
            return Open(channel);
        }

        private static TPCANStatus Open(TPCANHandle channel)
        {
            if (channel != TPCANHandle.PCAN_USBBUS1) return TPCANStatus.PCAN_ERROR_ILLPARAMVAL;
            lock (busLock)
            {
                received.Clear();
                rxPath = Environment.GetEnvironmentVariable("PCAN_RX_FILE");
                rxOffset = 0;
                open = true;
                PollReceiveFile();
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        /// <summary>
        /// The channel argument is ignored here and in Reset, Read and Write, so any handle acts on
        /// the one adapter once it is open.
        /// </summary>
        public static TPCANStatus Uninitialize(TPCANHandle channel)
        {
            lock (busLock)
            {
                if (!open) return TPCANStatus.PCAN_ERROR_INITIALIZE;
                open = false;
                received.Clear();
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Reset(TPCANHandle channel)
        {
            lock (busLock)
            {
                if (!open) return TPCANStatus.PCAN_ERROR_INITIALIZE;
                received.Clear();
            }
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus GetStatus(TPCANHandle channel)
        {
            // Only OK or not-initialized comes back; the real call also reports bus-light,
            // bus-heavy and bus-off states.
            lock (busLock) return open && channel == TPCANHandle.PCAN_USBBUS1 ? TPCANStatus.PCAN_ERROR_OK : TPCANStatus.PCAN_ERROR_INITIALIZE;
        }

        public static TPCANStatus Read(TPCANHandle channel, ref TPCANMsg message, ref TPCANTimestamp timestamp)
        {
            // The timestamp is never written; PCAN-Basic fills it with the reception time.
            if (!TryDequeue(out uint id, out byte[] data, out TPCANStatus status)) return status;
            int length = Math.Min(data.Length, 8);
            message = new TPCANMsg { ID = id, MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD, LEN = (byte)length, DATA = new byte[8] };
            Array.Copy(data, message.DATA, length);
            return TPCANStatus.PCAN_ERROR_OK;
        }

        /// <summary>The DLC code is the smallest FD length that holds the frame's bytes.</summary>
        public static TPCANStatus ReadFD(TPCANHandle channel, ref TPCANMsgFD message, ref TPCANTimestamp timestamp)
        {
            if (!TryDequeue(out uint id, out byte[] data, out TPCANStatus status)) return status;
            int length = Math.Min(data.Length, 64);
            // Every frame is marked standard, even one over 8 bytes, where PCAN-Basic sets
            // PCAN_MESSAGE_FD on FD frames.
            message = new TPCANMsgFD
            {
                ID = id,
                MSGTYPE = TPCANMessageType.PCAN_MESSAGE_STANDARD,
                DLC = (byte)Array.FindIndex(FdLengths, l => l >= length),
                DATA = new byte[64]
            };
            Array.Copy(data, message.DATA, length);
            return TPCANStatus.PCAN_ERROR_OK;
        }

        public static TPCANStatus Write(TPCANHandle channel, ref TPCANMsg message) =>
            Transmit(message.ID, message.DATA, Math.Min((int)message.LEN, 8));

        /// <summary>Without the FD flag the frame goes out as classic CAN, where DLC codes above 8 carry 8 bytes.</summary>
        public static TPCANStatus WriteFD(TPCANHandle channel, ref TPCANMsgFD message)
        {
            int length = message.DLC < FdLengths.Length ? FdLengths[message.DLC] : 64;
            bool fd = (message.MSGTYPE & TPCANMessageType.PCAN_MESSAGE_FD) != 0;
            return Transmit(message.ID, message.DATA, fd ? length : Math.Min(length, 8));
        }

        private static TPCANStatus Transmit(uint id, byte[] data, int length)
        {
            lock (busLock)
            {
                if (!open) return TPCANStatus.PCAN_ERROR_INITIALIZE;
                string path = Environment.GetEnvironmentVariable("PCAN_TX_FILE");
                if (!string.IsNullOrEmpty(path))
                {
                    var bytes = (data ?? Array.Empty<byte>()).Take(length).Select(b => b.ToString("X2"));
                    File.AppendAllText(path, $"{id:X3} {length} {string.Join(" ", bytes)}".TrimEnd() + "\n");
                }
            }
            // Sending never fails while open; the real call can report full queues or bus errors.
            return TPCANStatus.PCAN_ERROR_OK;
        }

        private static bool TryDequeue(out uint id, out byte[] data, out TPCANStatus status)
        {
            lock (busLock)
            {
                id = 0;
                data = null;
                status = TPCANStatus.PCAN_ERROR_INITIALIZE;
                if (!open) return false;
                if (received.Count == 0) PollReceiveFile();
                status = TPCANStatus.PCAN_ERROR_QRCVEMPTY;
                if (received.Count == 0) return false;
                (id, data) = received.Dequeue();
                status = TPCANStatus.PCAN_ERROR_OK;
                return true;
            }
        }

        /// <summary>Queues the complete lines written to the receive file since the last look.</summary>
        private static void PollReceiveFile()
        {
            if (string.IsNullOrEmpty(rxPath) || !File.Exists(rxPath)) return;
            using var stream = new FileStream(rxPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (stream.Length <= rxOffset) return;
            stream.Seek(rxOffset, SeekOrigin.Begin);
            var buffer = new byte[stream.Length - rxOffset];
            int count = stream.Read(buffer, 0, buffer.Length);
            int end = Array.LastIndexOf(buffer, (byte)'\n', count - 1);
            if (end < 0) return;
            rxOffset += end + 1;
            foreach (string rawLine in System.Text.Encoding.ASCII.GetString(buffer, 0, end).Split('\n'))
            {
                string line = rawLine.Split('#')[0].Trim();
                if (line.Length == 0) continue;
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                received.Enqueue((uint.Parse(parts[0], NumberStyles.HexNumber),
                    parts.Skip(1).Select(p => byte.Parse(p, NumberStyles.HexNumber)).ToArray()));
            }
        }
    }
}
