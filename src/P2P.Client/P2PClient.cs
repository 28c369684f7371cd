/*
 * Runs a console UDP peer-to-peer client that logs in to a relay server, fetches the user list and
 * sends text or files straight to another peer once a direct address for that peer is known. The
 * caller's thread sends requests and then polls boolean flags (login, user list, ACK) that the
 * background receive loop sets when the matching reply packet arrives. Large texts and files are
 * cut into numbered, Base64-carried segments that share one PacketID. The receiver collects these
 * in a dictionary until the count matches, then rebuilds and acknowledges them. Login must run
 * first, because it sends the first datagram and then starts the listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using P2P.Common;
using P2P.Common.Packet;
using System.IO;

namespace P2P.Client
{
    public class P2PClient:IDisposable
    {
        /// <summary>
        /// Used both as the number of resend attempts and as the number of polls inside each
        /// attempt, so waits multiply (10 sends × 10 polls).
        /// </summary>
        const int MAXRETRY = 10;
        /// <summary>
        /// Largest raw chunk in bytes before Base64 encoding; texts whose serialized form exceeds
        /// this, and every file, are split into chunks of this size.
        /// </summary>
        const long MAXBUFFERSIZE = 40280;

        /// <summary>
        /// Reset when a file transmission begins and set once every segment has been handed to the
        /// socket.
        /// </summary>
        AutoResetEvent fileSentEvent = new AutoResetEvent(false);

        private UdpClient client;

        /// <summary>
        /// Server endpoint built from the typed address and the shared server port; login, logout,
        /// user list and connection requests all go here.
        /// </summary>
        private IPEndPoint hostPoint;

        /// <summary>
        /// Overwritten by every Receive with the sender's endpoint, so ACK replies in the receive
        /// loop go back to whoever sent the packet just handled.
        /// </summary>
        private IPEndPoint remotePoint;

        /// <summary>
        /// Replaced wholesale by the receive thread on login and user-list replies, while the
        /// caller's thread searches it by UserName.
        /// </summary>
        private List<PeerEntity> userList;
        /// <summary>
        /// Set by the receive thread when a P2PAckPacket arrives; SendMessageTo clears it before
        /// sending and polls it afterwards.
        /// </summary>
        private bool ReceivedACK = false;

        private string UserName;

        /// <summary>
        /// Both flags are written by the receive thread and polled by Login and GetUserList, which
        /// is how replies reach the waiting caller.
        /// </summary>
        private bool bLogin = false;
        private bool bUserListComplete = false;
        private Thread listenThread;

        //record the packet received at client
        Dictionary<int, List<MassTextPacket>> packets = new Dictionary<int, List<MassTextPacket>>();

        public P2PClient(string serverIP)
        {
            ReceivedACK = false;
            remotePoint = new IPEndPoint(IPAddress.Any, 0);
            hostPoint = new IPEndPoint(IPAddress.Parse(serverIP), SystemConfig.SRV_PORT);
            client = new UdpClient();
            userList = new List<PeerEntity>();

            // The listener is only created here; it runs once Start is called.
            this.listenThread = new Thread(this.RecvThreadProc);
        }

        public void Start()
        {
            // Start is called on every login attempt, so this check keeps the thread from being
            // started twice.
            if (this.listenThread.ThreadState == ThreadState.Unstarted)
            {
                this.listenThread.Start();
            }
        }

        public void Login(string userName)
        {
            UserName = userName;
          
            for (int i = 0; i < MAXRETRY; ++i)
            {
                //send login message to server
                var packet = new UserLoginPacket(userName);
                var bytes = UtilityHelper.Serialize(packet);

                client.Send(bytes, bytes.Length, hostPoint);

                // Started after the first Send, which binds the UdpClient to a local port that the
                // listener can then receive on.
                Start();

                //wait for response from a server
                for (int j = 0; j < MAXRETRY; ++j)
                {
                    if (bLogin)
                    {
                        printf(string.Empty);
                        printf("Login P2P Server Success!\n");
                        printf("{0},Welcome to P2PDemo world.",UserName);
                        printf("You can input you command:\"send\",\"sendfile\",\"exit\",\"getu\"");
                        return;
                    }
                    // Each send waits up to 10 × 300 ms = 3 s for bLogin, so a server that never
                    // replies costs about 30 s before the failure message.
                    System.Threading.Thread.Sleep(300);
                }
            }

            printf("Error: {0} Login Server Failed!\n", userName);
            return ;
        }

        public void Logout()
        {
            if (bLogin)
            {
                var user = userList.SingleOrDefault(c => c.UserName == UserName);
                   // Removes the port mapping only when this user's own entry already has a P2P
                   // address; the result is only reported.
                   var result= user.P2PAddress != null && NAT.DeletePortMapping(user.P2PAddress.Port, ProtocolType.Udp);
                if (result) printf("Port unmapping successed!");
                var packet = new UserLogoutPacket(UserName);
                var bytes = UtilityHelper.Serialize(packet);

                client.Send(bytes, bytes.Length, hostPoint);
                this.bLogin = false;
                // Disposing stops the listener and closes the socket, and the process then ends,
                // so nothing after Logout runs.
                this.Dispose();

                Environment.Exit(0);
            }
        }

        public void GetUserList()
        {
            // Cleared first so a flag left over from an earlier reply cannot end the wait early;
            // each send is polled for up to 10 × 500 ms = 5 s.
            bUserListComplete = false;
            for (int i = 0; i < MAXRETRY; i++)
            {
                var packet = new UserListPacket();
                var bytes = UtilityHelper.Serialize(packet);

                client.Send(bytes, bytes.Length, hostPoint);

                for (int j = 0; j < MAXRETRY; ++j)
                {
                    if (bUserListComplete)
                    {
                        DisplayUsers(userList);
                        // Reset so that the next request starts from a cleared flag.
                        bUserListComplete = false;
                        return;
                    }

                    Thread.Sleep(500);
                }
            }
        }

        private void DisplayUsers(List<PeerEntity> users)
        {
            printf("Have {0} Users Logined.", users.Count);
            foreach (var item in users)
            {
                printf("Username: {0}, IP:{1}, Port:{2}", item.UserName, item.RemoteEndPoint.Address.ToString(), item.RemoteEndPoint.Port);
            }
        }

        //Send packet to peerClient
        private bool SendMessageTo(string toUserName, Packet packet)
        {
            // Returns false at once for a name not in the current list. Otherwise each of up to 10
            // rounds sends only when a direct address is known, then waits for an ACK, and in any
            // case asks the server to connect the two peers.
            var reqUser = userList.SingleOrDefault(c => c.UserName == toUserName);
            if (reqUser == null) return false;
            ReceivedACK = false;
            for (int i = 0; i < MAXRETRY; ++i)
            {
                // A P2P address with port 0 is treated as not yet usable, so sending is skipped
                // and only the connection request below is made.
                if (reqUser.P2PAddress != null && reqUser.P2PAddress.Port != 0)
                {
                    if (packet.GetType() == (typeof(TextPacket)))
                    {
                        var p = new TextPacket(toUserName, (packet as TextPacket).Message);
                        var bytes = UtilityHelper.Serialize(p);
                        // Only serialized texts over MAXBUFFERSIZE are segmented; anything smaller
                        // goes as one TextPacket datagram.
                        if (bytes.Length > MAXBUFFERSIZE)
                        {
                            var massPacket = new MassTextPacket();
                            massPacket.SeqID = 0;
                            // For 100000 bytes: 100000 / 40280 ≈ 2.48, rounded up to 3 segments.
                            massPacket.SeqCount = (int)Math.Ceiling((decimal)bytes.Length / MAXBUFFERSIZE);
                            // The hash code of the fresh segment object is the shared ID that the
                            // receiver groups segments by.
                            massPacket.PacketID = massPacket.GetHashCode();
                            long position = 0;

                            long transpage = bytes.Length < MAXBUFFERSIZE ? bytes.Length : MAXBUFFERSIZE;

                            while (position < bytes.Length && transpage > 0)
                            {
                                var sendBytes = new byte[transpage];
                                for (int j = 0; j < transpage; j++)
                                    sendBytes[j] = bytes[position + j];
                                position += transpage;

                                // Tracing 100000 bytes: after sending 40280, position 40280 gives
                                // another 40280; at 80560 the remainder is 19440; at 100000
                                // transpage becomes 0 and position reaches the length, ending the
                                // loop with SeqIDs 1, 2 and 3.
                                transpage = position + MAXBUFFERSIZE < bytes.Length ? MAXBUFFERSIZE : bytes.Length - position;

                                massPacket.SeqID = massPacket.SeqID + 1;
                                massPacket.Message = Convert.ToBase64String(sendBytes);
                                var segmentBytes = UtilityHelper.Serialize(massPacket);

                                client.Send(segmentBytes, segmentBytes.Length, reqUser.P2PAddress);

                                // Pauses between segments so they are not sent in one burst.
                                System.Threading.Thread.Sleep(100);
                            }
                        }
                        else
                            client.Send(bytes, bytes.Length, reqUser.P2PAddress);
                    }
                    else if (packet.GetType() == typeof(FileStreamPacket))
                    {
                        var filePacket = packet as FileStreamPacket;

                        // The whole file is reread and resent on every outer retry, using the same
                        // chunking as large texts.
                        FileStream fs = new FileStream(filePacket.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                        fileSentEvent.Reset();

                        filePacket.SeqID = 0;
                        filePacket.SeqCount = (int)Math.Ceiling((decimal)fs.Length / MAXBUFFERSIZE);
                        filePacket.PacketID = filePacket.GetHashCode();

                        long position = 0;

                        // An empty file gives transpage 0 and SeqCount 0, so no segment is sent.
                        long transpage = fs.Length < MAXBUFFERSIZE ? fs.Length : MAXBUFFERSIZE;
                        while (position < fs.Length && transpage > 0)
                        {

                            var bytes = new byte[transpage];
                            fs.Seek(position, SeekOrigin.Begin);
                            fs.Read(bytes, 0, (int)transpage);
                            position += transpage;

                            transpage = position + MAXBUFFERSIZE < fs.Length ? MAXBUFFERSIZE : fs.Length - position;

                            filePacket.SeqID = filePacket.SeqID + 1;
                            filePacket.Message = Convert.ToBase64String(bytes);
                            var segmentBytes = UtilityHelper.Serialize(filePacket);

                            client.Send(segmentBytes, segmentBytes.Length, reqUser.P2PAddress);

                            System.Threading.Thread.Sleep(300);
                        }

                        fileSentEvent.Set();
                    }


                    // After sending, waits up to 10 × 300 ms = 3 s for the receiver's single ACK,
                    // which is sent only once every segment has arrived.
                    for (int j = 0; j < MAXRETRY; ++j)
                    {
                        if (ReceivedACK)
                        {
                            ReceivedACK = false;
                            return true;
                        }

                        System.Threading.Thread.Sleep(300);
                    }
                }

                //try again. send connection request to server again.
                var connectPacket = new P2PConnectionPacket(UserName, toUserName);
                // Reached when there is no usable address or no ACK came; the server is asked
                // again to connect this user with the target.
                var connectBytes = UtilityHelper.Serialize(connectPacket);
                client.Send(connectBytes, connectBytes.Length, hostPoint);

                //wait target's reply
                for (int j = 0; j < MAXRETRY; ++j)
                {
                    // Polls the list for up to 3 s until the receive thread stores a P2P address
                    // for the target, typically on a punch-hole ACK.
                    reqUser = userList.Single(c => c.UserName == toUserName);
                    if (reqUser.P2PAddress != null && reqUser.P2PAddress.Port != 0)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(300);
                }
            }
            return false;
        }
  #region

        private void RecvThreadProc()
        {
            while (true)
            {
                try
                {
                // Blocks until any datagram arrives; any exception in this block, including a
                // failed cast or deserialization, is swallowed and the loop goes on.
                var buffer = client.Receive(ref remotePoint);
                var packet = UtilityHelper.Deserialize(buffer) as Packet;

                if (packet.GetType() == (typeof(UserListAckPacket)))
                {
                    var userListPacket = (UserListAckPacket)packet;
                    // The list is rebuilt from the reply before the flag is raised, so GetUserList
                    // sees the complete list once it sees the flag.
                    userList.Clear();
                    foreach (var item in userListPacket.Users)
                    {
                        userList.Add(item);
                    }

                    bUserListComplete = true;
                }

                else if (packet.GetType() == (typeof(UserLoginAckPacket)))
                {
                    ProcUserLoginAckMsg(packet);
                }

                else if (packet.GetType() == (typeof(TextPacket)))
                {
                    var p2Msg = (TextPacket)packet;

                    printf("Receive a message: {0}", p2Msg.Message);

                    //response ack message
                    var response = new P2PAckPacket();
                    
                    var ackBytes = UtilityHelper.Serialize(response);

                    client.Send(ackBytes, ackBytes.Length, remotePoint);
                }
                else if (packet.GetType() == (typeof(MassTextPacket)))
                {
                    // Segments are grouped by PacketID; duplicates are also counted, so reassembly
                    // runs as soon as the count equals SeqCount.
                    lock(this)
                    {

                    var p2Msg = (MassTextPacket)packet;
                    if (packets.ContainsKey(p2Msg.PacketID))
                        packets[p2Msg.PacketID].Add(p2Msg);
                    else
                        packets.Add(p2Msg.PacketID, new List<MassTextPacket> { p2Msg });

                    // Progress is count / SeqCount rounded to two decimals, e.g. 1 of 3 gives
                    // 0.33, shown as 33%.
                    printf("PacketID:{0}--SeqNo:{1}--progress:{2}%", p2Msg.PacketID, p2Msg.SeqID, (int)(Math.Round((decimal)packets[p2Msg.PacketID].Count / p2Msg.SeqCount, 2) * 100));
                    if (p2Msg.SeqCount == packets[p2Msg.PacketID].Count)
                    {
                        // Ordering by SeqID restores the sender's chunk order whatever order the
                        // datagrams came in, before the Base64 pieces are joined and deserialized
                        // back into a TextPacket.
                        var list = packets[p2Msg.PacketID].OrderBy(c => c.SeqID).ToList();
                        List<byte> bytes = new List<byte>();
                        foreach (var item in list)
                        {
                            var bts = Convert.FromBase64String(item.Message);
                            bytes.AddRange(bts);
                        }

                        var textPacket = UtilityHelper.Deserialize(bytes.ToArray()) as TextPacket;
                        printf("Receive a message: {0}", textPacket.Message);
                        //response ack message
                        var response = new P2PAckPacket();

                        var ackBytes = UtilityHelper.Serialize(response);

                        client.Send(ackBytes, ackBytes.Length, remotePoint);

                    }

                    }


                }
                else if (packet.GetType() == (typeof(FileStreamPacket)))
                {
                    lock (this)
                    {
                        var p2Msg = (FileStreamPacket)packet;
                        // File segments are stored in the same List<MassTextPacket> entries, which
                        // compiles only because FileStreamPacket is a MassTextPacket.
                        if (packets.ContainsKey(p2Msg.PacketID))
                            packets[p2Msg.PacketID].Add(p2Msg);
                        else
                            packets.Add(p2Msg.PacketID, new List<MassTextPacket> { p2Msg });

                        printf("PacketID:{0}--SeqNo:{1}--progress:{2}%", p2Msg.PacketID, p2Msg.SeqID, (int)(Math.Round((decimal)packets[p2Msg.PacketID].Count / p2Msg.SeqCount, 2) * 100));
                        if (p2Msg.SeqCount == packets[p2Msg.PacketID].Count)
                        {
                            var list = packets[p2Msg.PacketID].OrderBy(c => c.SeqID).ToList();

                            // Only the file name part of the sender's path is kept, with ".tmp"
                            // added, and it is created in the current directory, overwriting any
                            // earlier file of that name.
                            var fileStream = new FileStream(Path.GetFileName(p2Msg.FileName) + ".tmp", FileMode.Create, FileAccess.ReadWrite);

                            foreach (var item in list)
                            {
                                var bts = Convert.FromBase64String(item.Message);
                                fileStream.Write(bts, 0, bts.Length);
                            }

                            fileStream.Flush();
                            fileStream.Close();

                            printf("Receive a file: {0}",p2Msg.FileName);

                            // The segment list is emptied after writing.
                            packets[p2Msg.PacketID].Clear();


                            //response ack message
                            var response = new P2PAckPacket();

                            var ackBytes = UtilityHelper.Serialize(response);

                            client.Send(ackBytes, ackBytes.Length, remotePoint);

                        }


                    }
                }

                else if (packet.GetType() == (typeof(P2PAckPacket)))
                {
                    ReceivedACK = true;
                }

                else if (packet.GetType() == (typeof(P2PPunchHolePacket)))
                {
                    ProcP2PPunchHoleMsg(packet, remotePoint);
                }
                else if (packet.GetType() == (typeof(P2PPunchHoleAckPacket)))
                {
                    // The punch-hole reply marks the peer named as ToUserName as directly
                    // reachable at the endpoint the server reported, which ends the polling in
                    // SendMessageTo.
                    var user = userList.SingleOrDefault(c => c.UserName == (packet as P2PPunchHoleAckPacket).ToUserName);
                    user.P2PAddress = user.RemoteEndPoint;
                }
                }
                catch
                {
                }

                // Short pause after each packet, handled or not.
                Thread.Sleep(100);
            }
        }

        private void ProcUserLoginAckMsg(Packet packet)
        {
            // Set before the list is copied, so Login can see the flag while the copy below is
            // still running.
            bLogin = true;

            var loginAckPacket = packet as UserLoginAckPacket;

            lock(this)
            {
            userList.Clear();
            foreach (var item in loginAckPacket.Users) userList.Add(item);
        }
        }

        private void ProcP2PPunchHoleMsg(Packet packet, IPEndPoint remoteEP)
        {
            var punchReqMsg = (P2PPunchHolePacket)packet;
            // Both names must be in the local list, or the request is dropped with no reply.
            var reqClient = userList.SingleOrDefault(c => c.UserName == punchReqMsg.ToUserName);
            var srcClient = userList.SingleOrDefault(c => c.UserName == punchReqMsg.UserName);
            if (reqClient == null || srcClient == null) return;
            reqClient.P2PAddress = reqClient.RemoteEndPoint;

            printf("Set P2P Address for {0}->[{1}]", srcClient.UserName, reqClient.P2PAddress.ToString());

            // The mapping result is only printed; the ACK below is sent either way.
            var result = NAT.AddPortMapping(reqClient.P2PAddress.Port, ProtocolType.Udp, "AddPortMapping");
            if (result) printf("Port mapping successed!");

            var ackMsg = new P2PPunchHoleAckPacket(punchReqMsg.UserName, punchReqMsg.ToUserName);
            var ackBytes = UtilityHelper.Serialize(ackMsg);

            // Sent to the requester's server-reported endpoint rather than to remotePoint, so this
            // datagram goes out directly from this peer to that one.
            client.Send(ackBytes, ackBytes.Length, srcClient.RemoteEndPoint);
        }
#endregion

        public void ParseCommand(string cmdstring)
        {
            cmdstring = cmdstring.Trim();
            // Split on single spaces keeps empty entries, so "send bob  hi" yields an empty string
            // that Join puts back, giving " hi".
            string[] cmd = cmdstring.Split(' ');

            // Split always returns at least one element, so an empty line reaches the default
            // branch as an unknown command.
            if (cmd.Length > 0)
                switch (cmd[0].ToLower())
                {
                    case "exit":
                        this.Logout();
                        break;
                    case "send":
                        if (cmd.Length > 2)
                        {
                            string reqUserName = cmd[1];
                            // Everything after the user name is the message, e.g. "send bob hello
                            // world" sends "hello world" to bob.
                            string message = string.Join(" ", cmd, 2, cmd.Length - 2);
                            var packet = new TextPacket(reqUserName, message);
                            if (SendMessageTo(reqUserName, packet))
                            {
                                Console.WriteLine("Send OK!");
                            }
                            else
                                Console.WriteLine("Send Failed!");
                        }
                        break;

                    // The rest of the line is the file path, which may contain spaces; the file is
                    // opened only inside SendMessageTo.
                    case "sendfile":
                        if ((cmd.Length > 2))
                        {
                            string reqUserName = cmd[1];
                            string filePath = string.Join(" ", cmd, 2, cmd.Length - 2);

                            var packet = new FileStreamPacket(reqUserName, filePath);
                            if (SendMessageTo(reqUserName, packet))
                            {
                                Console.WriteLine("Send File OK!");
                            }
                            else
                                Console.WriteLine("Send File Failed!");
                        }

                        break;

                    case "getu":
                        this.GetUserList();
                        break;
                    default:
                        Console.WriteLine("Unknown command {0}", cmdstring);
                        break;
                }
        }

        public void Dispose()
        {
            try
            {
                // The listener is blocked in Receive, so it is aborted rather than asked to stop;
                // failures here are ignored.
                this.listenThread.Abort();
                this.client.Close();
            }
            catch 
            {
                
            }
        }

        #region Helper Method
        /// <summary>
        /// Thin wrapper over Console.WriteLine composite formatting.
        /// </summary>
        void printf(string format, params object[] arg)
        {
            Console.WriteLine(format, arg);
        }
        #endregion
    }
}
