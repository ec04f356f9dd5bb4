using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using barracudalib.utils;
using Xunit;

namespace barracuda.Tests
{
    /// <summary>
    /// Against the NTP server that the README's test command starts on 127.0.0.1.
    /// </summary>
    [Collection("registry")]
    public class ClockTests : RegistryTest
    {
        [Fact]
        public void NtpClientGivesTheServersTime()
        {
            NTPClient client = new NTPClient("127.0.0.1");
            client.Connect(false);

            // The reference timestamp is when the server's clock was last set; chrony's local
            // clock sets it every 64 seconds.
            Assert.InRange(client.ReferenceTimestamp, DateTime.Now.AddMinutes(-2), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void NtpClientFailsWithoutAServerAndDoesNotSetTheClock()
        {
            Assert.ThrowsAny<SocketException>(() => new NTPClient("127.0.0.2").Connect(false));
            Assert.Throws<NotSupportedException>(() => new NTPClient("127.0.0.1").Connect(true));
        }

        [Theory]
        [InlineData(0x1B)]  // a client's request (mode 3), not a server's answer
        [InlineData(0xE4)]  // a server's answer whose leap indicator is Alarm
        public async Task NtpClientRefusesAnAnswerThatIsNotASynchronisedServers(int firstByte)
        {
            using (UdpClient server = new UdpClient(new IPEndPoint(IPAddress.Parse("127.0.0.3"), 123)))
            {
                Task answer = Task.Run(() =>
                {
                    IPEndPoint client = null;
                    server.Receive(ref client);
                    byte[] packet = new byte[48];
                    packet[0] = (byte)firstByte;
                    server.Send(packet, packet.Length, client);
                });
                Assert.Throws<ApplicationException>(() => new NTPClient("127.0.0.3").Connect(false));
                await answer;
            }
        }

        [Fact]
        public void TimeToolCountsTheTrialFromTheRecordedInstallation()
        {
            TimeTool timeTool = new TimeTool(TimeSpan.FromDays(Defaults.EVALUATION_PERIOD), "127.0.0.1");

            new RegistryUtil().SetInstallationTime(DateTime.Now.AddDays(-10));
            Assert.InRange(timeTool.RemainingDays, 20.9, 21.1);

            new RegistryUtil().SetInstallationTime(DateTime.Now.AddDays(-40));
            Assert.InRange(timeTool.RemainingDays, -9.1, -8.9);
        }
    }
}
