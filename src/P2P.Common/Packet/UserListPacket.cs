/*
 * Carries a list of PeerEntity records under MSG_GETUSERLIST. Both constructors set UserName to
 * String.Empty, so the packet names no user.
 */
using System;
using System.Collections.Generic;

namespace P2P.Common.Packet
{
  
   [Serializable]
    public class UserListPacket : Packet
    {
        /// <summary>
        /// The parameterless constructor keeps this empty list, so Users is non-null.
        /// </summary>
        private List<PeerEntity> users = new  List<PeerEntity>();

        public List<PeerEntity> Users
        {
            get { return  this.users; }
            set { this.users = value; }
        }

        public UserListPacket() : base(String.Empty)
        {
        }

        /// <summary>
        /// Stores the given reference, so changes the caller makes to the list later show through
        /// Users.
        /// </summary>
        public UserListPacket(List<PeerEntity> users)
            : base(String.Empty)
        {
            this.users = users;
        }

        public override int GetCommandType()
        {
            return Command.MSG_GETUSERLIST;
        }
    }

}
