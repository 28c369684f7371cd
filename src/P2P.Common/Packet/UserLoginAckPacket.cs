/*
 * Login reply carrying a list of PeerEntity records under MSG_USERLOGIN_ACK. The constructor sets
 * no UserName and stores the caller's list reference, so a null argument leaves Users null.
 */
using System.Collections.Generic;

namespace P2P.Common.Packet
{
    [System.Serializable]
    public class UserLoginAckPacket : Packet
    {
        private List<PeerEntity> users = new List<PeerEntity>();

        public List<PeerEntity> Users
        {
            get { return this.users; }
            set { this.users = value; }
        }

        public UserLoginAckPacket(List<PeerEntity> users)
        {
            this.users = users;
        }

        public override int GetCommandType()
        {
            return Command.MSG_USERLOGIN_ACK;
        }
    }
}
