/*
 * Connection request under MSG_P2PCONNECT that names the sending user in the inherited UserName
 * and the target user by name, with a PeerEntity describing a peer.
 */
using System;
using P2P.Common;
using P2P.Common.Packet;

namespace P2P.Common.Packet
{
   /// <summary>
   /// Summary description for P2PConnectionPacket.
   /// </summary>
   [Serializable]
   public class P2PConnectionPacket : Packet
    {
       /// <summary>
       /// Preset to an empty PeerEntity, so Peer is non-null until the setter replaces it.
       /// </summary>
       private PeerEntity peer = new PeerEntity();
       private string toUserName;

       public PeerEntity Peer
       {
           get { return this.peer; }
           set { this.peer = value; }
       }

       public string ToUserName
       {
           get { return this.toUserName; }
           set { this.toUserName = value; }
       }

       public P2PConnectionPacket(string username, string toUserName)
           : base(username)
       {
           this.toUserName = toUserName;
       }

       public override int GetCommandType()
       {
           return Command.MSG_P2PCONNECT;
       }
   }
}
