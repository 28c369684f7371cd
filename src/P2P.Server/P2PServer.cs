/*
 * Runs a UDP rendezvous server for peer-to-peer clients. Start binds a UdpClient on the configured
 * port, and one background thread receives datagrams, deserializes each into a Packet and
 * dispatches it by command type to a handler. The handlers share userList, the registered peers
 * keyed by user name. Login replaces any entry with the same name and sends the whole list to
 * every peer. Logout removes the entry. A connect request sends a punch-hole packet to the
 * target's recorded endpoint, and a list request is answered to its sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using P2P.Common.Packet;
using P2P.Common;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace P2P.Server
{
    public partial class P2PServer
    {
        /// <summary>
        /// Created in Start rather than the constructor; the receive loop and every handler send
        /// through it.
        /// </summary>
        private UdpClient server;

        /// <summary>
        /// Registered peers, each with the endpoint its login datagram came from; sent whole in
        /// login and list acknowledgements.
        /// </summary>
        private List<PeerEntity> userList;

        private Thread serverThread;

        public P2PServer()
        {
            userList = new List<PeerEntity>();
            // The thread is only started in Start, after the socket exists, because RecvThreadProc
            // calls server.Receive at once.
            serverThread = new Thread(new ThreadStart(RecvThreadProc));
        }

        public void Start()
        {
       
           
            try  
            {
                server = new UdpClient(SystemConfig.SRV_PORT);
                
                serverThread.Start();
                printf("P2P Server started, waiting client connect...");
            }
            catch (Exception ex)
            {
                printf("Start P2P Server error: " + ex.Message);
                // Rethrows after logging so the caller sees the failure.
                throw ex;
            }
        }

        public void Stop()
        {
            Console.WriteLine("P2P Server stopping...");

            try
            {
                serverThread.Abort();
                server.Close();
                Console.WriteLine("Stop OK.");
            }
            catch(Exception ex)
            {
                Console.WriteLine("Stop error: " + ex.Message);
                throw ex;
            }
        }

        private void ProcUserLoginMsg(Packet packet, System.Net.IPEndPoint remoteEP)
        {
            //解析数据包
            UserLoginPacket pkt = (UserLoginPacket)packet;
           
            printf("has an user login: {0}", pkt.UserName);

            //通知其他客户端
            IPEndPoint newEP = new IPEndPoint(remoteEP.Address, remoteEP.Port);

            // The endpoint stored is the source address seen on the datagram, which is what later
            // sends are addressed to.
            PeerEntity client = new PeerEntity();
            client.ActiveTime = DateTime.Now.Ticks;
            client.RemoteEndPoint = newEP;
            client.UserName = packet.UserName;


            lock(this)
            {
                // Removing by name before adding makes a repeated login replace the old endpoint
                // instead of adding a second entry.
                userList.RemoveAll(c => c.UserName == client.UserName);
                userList.Add(client);
            }


            //应答注册用户
            UserLoginAckPacket pktAck = new UserLoginAckPacket(userList);
            //序列化
            byte[] data = UtilityHelper.Serialize(pktAck);

            //发送
            foreach (PeerEntity node in userList)
            {
                // Every registered peer, including the new one, gets the same acknowledgement;
                // with three users logged in, three datagrams go out.
                server.Send(data, data.Length, node.RemoteEndPoint);
                // With n peers, a login holds the receive thread for about n × 100 ms.
                Thread.Sleep(100);
            }
        }

        private void ProcUserLogoutMsg(Packet packet, System.Net.IPEndPoint remoteEP)
        {

            //解析数据包
            UserLogoutPacket lgoutMsg = (UserLogoutPacket)packet;

            printf("has an user logout: {0}", lgoutMsg.UserName);

            // SingleOrDefault yields null when no name matches, so an unknown logout changes
            // nothing.
            PeerEntity peer = userList.SingleOrDefault(c => c.UserName == lgoutMsg.UserName);
            if (peer != null)
            {
                userList.Remove(peer);
            }

        }

        private void ProcP2PConnectMsg(Packet packet, System.Net.IPEndPoint remoteEP)
        {

            //解析数据包
            P2PConnectionPacket transMsg = (P2PConnectionPacket)packet;

            printf("{0}({1}) wants to p2p {2}",remoteEP.Address.ToString(), transMsg.UserName, transMsg.ToUserName);

            //根据用户名查找客户端的IP信息
            PeerEntity peer = userList.SingleOrDefault(c => c.UserName == transMsg.ToUserName);

            //目标不存在？
            if (peer == null)
            {
                // An unknown target gets no packet and the requester gets no reply.
                return;
            }

            // The packet goes to the target, not the requester, and carries both names so the
            // target learns who asked.
            P2PPunchHolePacket pkt = new P2PPunchHolePacket(transMsg.UserName, peer.UserName);
            byte[] data = UtilityHelper.Serialize(pkt);
            server.Send(data, data.Length, peer.RemoteEndPoint);
        }

        private void ProcGetUserListMsg(Packet packet, System.Net.IPEndPoint remoteEP)
        {
            UserListAckPacket ackpkt = new UserListAckPacket(userList);
            byte[] data = UtilityHelper.Serialize(ackpkt);
            // Only the requesting endpoint receives the list.
            server.Send(data, data.Length, remoteEP);
        }

        private void ProcUserActiveQueryMsg(Packet packet, System.Net.IPEndPoint remoteEP)
        {
        }

        private void RecvThreadProc()
        {
            // Runs until Stop aborts the thread; the empty catch swallows failures from receive,
            // deserialization, casts or handlers, so one bad datagram does not end the loop.
            while (true)
            {
                try
                {
                    // Receive fills remoteEP with the sender's address.
                    IPEndPoint remoteEP = null;
                    byte[] buffer = server.Receive(ref remoteEP);
                    Packet packet = (Packet)UtilityHelper.Deserialize(buffer);

                    // Command types without a case are dropped.
                    switch (packet.GetCommandType())
                    {
                        case Command.MSG_USERLOGIN:
                            ProcUserLoginMsg(packet, remoteEP);
                            break;
                        case Command.MSG_GETUSERLIST:
                            ProcGetUserListMsg(packet, remoteEP);
                            break;
                        case Command.MSG_P2PCONNECT:
                            ProcP2PConnectMsg(packet, remoteEP);
                            break;
                        case Command.MSG_USERLOGOUT:
                            ProcUserLogoutMsg(packet, remoteEP);
                            break;
                        case Command.MSG_USERACTIVEQUERY:
                            ProcUserActiveQueryMsg(packet, remoteEP);
                            break;
                    }
                }
                catch
                {
                }
            }
        }

        private void printf(string format, params string[] arg)
        {
            // Placeholders such as {0} in format are filled from arg.
            Console.WriteLine(format, arg);
        }



    }
}
