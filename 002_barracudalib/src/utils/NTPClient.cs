using System;
using System.Net;
using System.Net.Sockets;

namespace barracudalib.utils
{
    /// <summary>
    /// Asks an NTP server for the time: one client request over UDP port 123.
    /// </summary>
    public class NTPClient
    {
        private const int NTP_PORT = 123;
        private const int PACKET_LENGTH = 48;
        private const int TIMEOUT_MILLISECONDS = 5000;
        private const int REFERENCE_TIMESTAMP_OFFSET = 16;
        private static readonly DateTime NTP_EPOCH = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        private string timeServer;
        private byte[] answer;

        public NTPClient(string timeServer)
        {
            this.timeServer = timeServer;
        }

        /// <summary>
        /// The two leading bits of the answer's header.
        /// </summary>
        private _LeapIndicator LeapIndicator
        {
            get { return (_LeapIndicator)(answer[0] >> 6); }
        }

        /// <summary>
        /// The three last bits of the header count the modes from 1 (symmetric active) to 5
        /// (broadcast), one above their _Mode values; 0, 6 and 7 are Unknown.
        /// </summary>
        private _Mode Mode
        {
            get
            {
                int mode = answer[0] & 0x07;
                return (mode >= 1 && mode <= 5) ? (_Mode)(mode - 1) : _Mode.Unknown;
            }
        }

        /// <summary>
        /// The answer's reference timestamp, seconds and fraction since 1900-01-01 UTC, as a local
        /// time.
        /// </summary>
        public DateTime ReferenceTimestamp
        {
            get
            {
                ulong seconds = ReadUInt32(REFERENCE_TIMESTAMP_OFFSET);
                ulong fraction = ReadUInt32(REFERENCE_TIMESTAMP_OFFSET + 4);
                double milliseconds = seconds * 1000.0 + fraction * 1000.0 / 0x100000000L;
                return NTP_EPOCH.AddMilliseconds(milliseconds).ToLocalTime();
            }
        }

        private ulong ReadUInt32(int offset)
        {
            return (ulong)answer[offset] << 24 | (ulong)answer[offset + 1] << 16 | (ulong)answer[offset + 2] << 8 | answer[offset + 3];
        }

        /// <summary>
        /// Sends the request and decodes the answer. No answer within a few seconds, or one that
        /// is not a synchronised server's, throws.
        /// </summary>
        /// <param name="updateSystemTime">Also set this machine's clock from the answer; not
        /// supported.</param>
        public void Connect(bool updateSystemTime)
        {
            if (updateSystemTime)
            {
                throw new NotSupportedException("Setting the system clock is not supported.");
            }
            byte[] request = new byte[PACKET_LENGTH];
            // Leap indicator 0, version 3, mode 3 (client).
            request[0] = 0x1B;
            using (UdpClient client = new UdpClient())
            {
                client.Client.ReceiveTimeout = TIMEOUT_MILLISECONDS;
                client.Connect(timeServer, NTP_PORT);
                client.Send(request, request.Length);
                IPEndPoint sender = null;
                answer = client.Receive(ref sender);
            }
            if (answer.Length < PACKET_LENGTH || Mode != _Mode.Server)
            {
                throw new ApplicationException("The answer of " + timeServer + " is not an NTP server's.");
            }
            if (LeapIndicator == _LeapIndicator.Alarm)
            {
                throw new ApplicationException("The clock of " + timeServer + " is not synchronized.");
            }
        }
    }
}
