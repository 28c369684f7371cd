/*
 * Login request under MSG_USERLOGIN that names the user, with a PeerEntity preset to an empty
 * instance that can be filled in or replaced through Peer.
 */
namespace P2P.Common.Packet
{
    using System;

    [Serializable]
    public class UserLoginPacket : Packet
    {
        public override int GetCommandType()
        {
            return Command.MSG_USERLOGIN;
        }

        private PeerEntity peer = new PeerEntity();

        public PeerEntity Peer
        {
            get { return this.peer; }
            set { this.peer = value; }
        }

        public UserLoginPacket(string username) : base(username)
        {
           
        }
   }
}
