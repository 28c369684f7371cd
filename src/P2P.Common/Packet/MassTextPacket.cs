using System;

namespace P2P.Common.Packet
{
    /// <summary>
    /// Summary description for MassTextPacket.
    /// </summary>
    [Serializable]
    public class MassTextPacket : TextPacket
    {
        /// <summary>
        /// ID of each segment
        /// </summary>
        private int seqID = 0;

        /// <summary>
        /// Set the same on every segment, equal to ceil(bytes / 40280) on the sender.
        /// </summary>
        private int seqCount = 0;

        /// <summary>
        /// Taken from the sender's hash code. The receiver groups segments by it.
        /// </summary>
        private int packetID = 0;

        /// <summary>
        /// Sequence id of a massive text message
        /// This is used if the stream is fragmented
        /// </summary>
        public int SeqID
        {
            get { return this.seqID; }
            set { this.seqID = value; }
        }

        /// <summary>
        /// Total number of messages
        /// </summary>
        public int SeqCount
        {
            get { return this.seqCount; }
            set { this.seqCount = value; }
        }

        /// <summary>
        /// ID shared by all the segments of one message
        /// </summary>
        public int PacketID
        {
            get { return packetID; }
            set { packetID = value; }
        }

        /// <summary>
        /// Receivers join segments in SeqID order once SeqCount of them are held.
        /// </summary>
        public MassTextPacket()
        {
        }
    }
}
