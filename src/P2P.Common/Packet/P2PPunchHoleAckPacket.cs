/*
 * Reuses the sender and target names of P2PPunchHolePacket; only the type tells this reply apart.
 */
namespace P2P.Common.Packet
{
    using System;

    [Serializable]
    public class P2PPunchHoleAckPacket : P2PPunchHolePacket
    {
        public P2PPunchHoleAckPacket(string fromUser, string toUser)
            : base(fromUser, toUser)
        {
        }
    }
}
