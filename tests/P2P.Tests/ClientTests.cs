using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using P2P.Client;
using P2P.Common;
using P2P.Common.Packet;
using P2P.Server;
using Xunit;

namespace P2P.Tests
{
    /// <summary>
    /// The client's commands against the real server on 127.0.0.1, both printing to one console
    /// </summary>
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// Kept so Dispose can put the real console back after the test.
        /// </summary>
        private readonly TextWriter consoleOut = Console.Out;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter console;
        private readonly P2PServer server = new P2PServer();
        private readonly List<P2PClient> clients = new List<P2PClient>();

        public ClientTests()
        {
            // Server and client threads write at once, so all writes go through this synchronized
            // wrapper around the StringWriter.
            console = TextWriter.Synchronized(output);
            Console.SetOut(console);
            server.Start();
        }

        public void Dispose()
        {
            // Closes the clients before the server stops; the console is restored last, so
            // anything printed during shutdown still goes to the captured writer.
            foreach (var client in clients)
                client.Dispose();
            server.Stop();
            Console.SetOut(consoleOut);
        }

        private string Output
        {
            // Takes the snapshot under a lock on the same wrapper the writes go through.
            get { lock (console) return output.ToString(); }
        }

        private P2PClient Login(string userName)
        {
            var client = new P2PClient("127.0.0.1");
            // Added before Login runs, so Dispose still closes the client if Login throws.
            clients.Add(client);
            client.Login(userName);
            return client;
        }

        private ProgramRun LoginProgram(string userName)
        {
            // Answers the client program's prompts with the server address and then the user name,
            // and waits up to ten seconds for the success line.
            var run = new ProgramRun("P2P.Client.exe");
            run.Type("127.0.0.1");
            run.Type(userName);
            Assert.True(ProgramRun.Until(() => run.Output.Contains("Login P2P Server Success!")));
            return run;
        }

        [Fact]
        public void LoginIsWelcomedAndAnnounced()
        {
            Login("alice");

            // The server's announcement and the client's own messages are both checked in the one
            // shared output.
            Assert.Contains("has an user login: alice", Output);
            Assert.Contains("Login P2P Server Success!", Output);
            Assert.Contains("alice,Welcome to P2PDemo world.", Output);
        }

        [Fact]
        public void GetuListsTheLoggedInUsers()
        {
            var alice = Login("alice");
            Login("bob");

            alice.ParseCommand("getu");

            Assert.Contains("Have 2 Users Logined.", Output);
            Assert.Contains("Username: bob, IP:127.0.0.1", Output);
        }

        [Fact]
        public void LoginAgainAfterARestartReplacesTheUser()
        {
            var alice = Login("alice");
            // Bob's first client is closed without logging out, and a new one logs in under the
            // same name; the count staying at 2 shows the new login replaced the old entry, and
            // the send reaching bob shows it uses the new endpoint.
            Login("bob").Dispose();
            Login("bob");

            alice.ParseCommand("send bob hi");
            alice.ParseCommand("getu");

            Assert.Contains("Send OK!", Output);
            Assert.Contains("Have 2 Users Logined.", Output);
        }

        [Fact]
        public void SendPassesTheTextAsTypedPeerToPeer()
        {
            var alice = Login("alice");
            Login("bob");

            // The double space must come through unchanged, so the command line is not split and
            // rejoined word by word; the trailing NewLine in the check shows nothing follows the
            // text.
            alice.ParseCommand("send bob hello  world");

            Assert.Contains("127.0.0.1(alice) wants to p2p bob", Output);
            Assert.Contains("Receive a message: hello  world" + Environment.NewLine, Output);
            Assert.Contains("Send OK!", Output);
        }

        [Fact]
        public void StrayPacketsLeaveTheReceiverListening()
        {
            var alice = Login("alice");
            Login("bob");
            using (var udp = new UdpClient())
            {
                // A connection request for a user "dave" who never logged in, sent straight to the
                // server.
                var punch = UtilityHelper.Serialize(new P2PConnectionPacket("dave", "bob"));
                udp.Send(punch, punch.Length, "127.0.0.1", SystemConfig.SRV_PORT);
                var request = UtilityHelper.Serialize(new UserListPacket());
                // The user list gives bob's endpoint as the server knows it, so three junk bytes
                // can be sent straight to bob's receiver.
                udp.Send(request, request.Length, "127.0.0.1", SystemConfig.SRV_PORT);
                // Five seconds, so a missing answer fails the test instead of hanging it.
                udp.Client.ReceiveTimeout = 5000;
                IPEndPoint remoteEP = null;
                var users = ((UserListAckPacket)UtilityHelper.Deserialize(udp.Receive(ref remoteEP))).Users;
                udp.Send(new byte[] { 1, 2, 3 }, 3, users.Single(c => c.UserName == "bob").RemoteEndPoint);
            }

            alice.ParseCommand("send bob hi");

            Assert.Contains("Send OK!", Output);
        }

        [Fact]
        public void LongSendArrivesWholeInPieces()
        {
            var alice = Login("alice");
            Login("bob");
            // 9000 pieces of five characters, such as "0abcd" then "1abcd", make 45,000
            // characters.
            string text = string.Concat(Enumerable.Range(0, 9000).Select(i => (i % 10) + "abcd"));

            alice.ParseCommand("send bob " + text);

            // Sequence number 2 shows the message was sent in more than one piece.
            Assert.Contains("--SeqNo:2--", Output);
            Assert.Contains("Receive a message: " + text + Environment.NewLine, Output);
            Assert.Contains("Send OK!", Output);
        }

        [Fact]
        public void SendfileWritesTheFileAsNameTmpInTheReceiversFolder()
        {
            var alice = Login("alice");
            Login("bob");
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            // The space in the name checks that the path after the user name is taken whole.
            string path = Path.Combine(dir, "my notes.bin");
            var data = new byte[100000];
            new Random(1).NextBytes(data);
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllBytes(path, data);

                alice.ParseCommand("sendfile bob " + path);

                Assert.Contains("Send File OK!", Output);
                // The receiver writes the name plus ".tmp" into its working directory, not next to
                // the source file.
                Assert.Equal(data, File.ReadAllBytes("my notes.bin.tmp"));
                Assert.False(File.Exists(path + ".tmp"));
            }
            finally
            {
                Directory.Delete(dir, true);
                File.Delete("my notes.bin.tmp");
            }
        }

        [Fact]
        public void SendToAUserNotLoggedInFailsAndTheClientGoesOn()
        {
            var alice = Login("alice");

            // Carol never logged in; the getu that follows shows the client still takes commands.
            alice.ParseCommand("send carol hi");
            alice.ParseCommand("getu");

            Assert.Contains("Send Failed!", Output);
            Assert.Contains("Have 1 Users Logined.", Output);
        }

        [Fact]
        public void UnknownCommandIsReported()
        {
            Login("alice").ParseCommand("bogus 1");

            Assert.Contains("Unknown command bogus 1", Output);
        }

        [Fact]
        public void ExitAfterAMessageLogsOutAndEndsTheClient()
        {
            var alice = Login("alice");
            // Bob runs as a separate process so that exit can end it and report an exit code.
            using (var bob = LoginProgram("bob"))
            {
                alice.ParseCommand("send bob hi");
                Assert.True(ProgramRun.Until(() => bob.Output.Contains("Receive a message: hi")));

                Assert.Equal(0, bob.Exit("exit"));
                // The client removes its port mapping as it exits.
                Assert.Contains("Port unmapping successed!", bob.Output);
            }
            // The server notices the logout after the process has ended, so the test polls for it.
            Assert.True(ProgramRun.Until(() => Output.Contains("has an user logout: bob")));
            alice.ParseCommand("getu");
            Assert.Contains("Have 1 Users Logined.", Output);
        }

        [Fact]
        public void ExitRightAfterLoginLogsOutAndEndsTheClient()
        {
            using (var carol = LoginProgram("carol"))
            {
                Assert.Equal(0, carol.Exit("exit"));
            }
            Assert.True(ProgramRun.Until(() => Output.Contains("has an user logout: carol")));
        }
    }
}
