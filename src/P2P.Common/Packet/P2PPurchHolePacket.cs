namespace P2P.Common.Packet
{
    using System;

    [Serializable]
    public class P2PPurchHolePacket : Packet
    {
        private string toUserName;

        public string ToUserName
        {
            get { return this.toUserName; }
            set { this.toUserName = value; }
        }

        public P2PPurchHolePacket(string fromUsername, string toUserName)
            : base(fromUsername)
        {
            this.toUserName = toUserName;
        }
    }
}
