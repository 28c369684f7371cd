/*
 * Starts the server program as its own process and waits for its start line. It sends three junk
 * bytes and then a user list request, and gets an answer to the request, which shows the server
 * survives a stray packet. An empty input line then stops it with exit code 0 and "Stop OK.".
 */
using System.Net;
using System.Net.Sockets;
using P2P.Common;
using P2P.Common.Packet;
using Xunit;

namespace P2P.Tests
{
    public class ServerTests
    {
        [Fact]
        public void ServerAnswersOnItsPortPastAStrayPacketAndStopsOnEnter()
        {
            using (var server = new ProgramRun("P2P.Server.exe"))
            using (var udp = new UdpClient())
            {
                Assert.True(ProgramRun.Until(() => server.Output.Contains("P2P Server started, waiting client connect...")));

                udp.Send(new byte[] { 1, 2, 3 }, 3, "127.0.0.1", SystemConfig.SRV_PORT);
                var request = UtilityHelper.Serialize(new UserListPacket());
                udp.Send(request, request.Length, "127.0.0.1", SystemConfig.SRV_PORT);
                udp.Client.ReceiveTimeout = 5000;
                IPEndPoint remoteEP = null;
                Assert.IsType<UserListAckPacket>(UtilityHelper.Deserialize(udp.Receive(ref remoteEP)));

                Assert.Equal(0, server.Exit(""));
                Assert.Contains("Stop OK.", server.Output);
            }
        }
    }
}
