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

        private int seqCount = 0;

        private int _CLSD = 0;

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
        /// Configuration Loss Slot Degree, Let CLSD <= 0 Disable Slot
        /// </summary>
        public int CLSD
        {
            get { return _CLSD; }
            set { _CLSD = value; }
        }

        public MassTextPacket()
        {
        }
    }
}
