/*
 * A text packet with no fields of its own; it keeps the base GetCommandType, which returns -1.
 */
namespace P2P.Common.Packet
{
    [System.Serializable]
    public class P2PAckPacket : TextPacket
    {
        public P2PAckPacket()
        {
        }
    }
}
