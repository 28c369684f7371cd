namespace P2P.Common.Packet
{
    using System;

    [Serializable]
    public class P2PPurchHoleAckPacket : P2PPurchHolePacket
    {
        public P2PPurchHoleAckPacket(string fromUser, string toUser)
            : base(fromUser, toUser)
        {
        }
    }
}
