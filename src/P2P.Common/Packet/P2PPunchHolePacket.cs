/*
 * Carries the sender name in the inherited UserName plus a target name. With no GetCommandType
 * override, its command type is the base value of -1.
 */
namespace P2P.Common.Packet
{
    using System;

    [Serializable]
    public class P2PPunchHolePacket : Packet
    {
        private string toUserName;

        public string ToUserName
        {
            get { return this.toUserName; }
            set { this.toUserName = value; }
        }

        public P2PPunchHolePacket(string fromUsername, string toUserName)
            : base(fromUsername)
        {
            this.toUserName = toUserName;
        }
    }
}
