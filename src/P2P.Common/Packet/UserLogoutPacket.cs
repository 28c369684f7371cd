using System;

namespace P2P.Common.Packet
{
    /// <summary>
    /// To logout a specific user name from P2P center server
    /// </summary>
    [Serializable]
    public class UserLogoutPacket : Packet
    {
        /// <summary>
        /// UserName is the only data this packet carries.
        /// </summary>
        public UserLogoutPacket(string username) : base(username)
        {
           this.UserName = username;   
        }

        /// <summary>
        /// Reports MSG_USERLOGOUT (4).
        /// </summary>
        public override int GetCommandType()
        {
            return Command.MSG_USERLOGOUT;
        }
    }
}
