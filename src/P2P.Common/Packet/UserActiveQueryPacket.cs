/*
 * Pairs the asking user's name with a PeerEntity to check, under the base command code of -1. The
 * one-argument constructor keeps a fresh empty PeerEntity, and the two-argument constructor
 * replaces it with the given instance.
 */
namespace P2P.Common.Packet
{
    /// <summary>
    /// query the activity of a connection
    /// </summary>
    public class UserActiveQueryPacket : Packet
    {
        private PeerEntity peer = new PeerEntity();

        public PeerEntity Peer
        {
            get { return this.peer; }
            set { this.peer = value; }
        }

        public UserActiveQueryPacket(string username)
            : base(username)
        {
        }

        public UserActiveQueryPacket(string username, PeerEntity peer)
            : base(username)
        {
            this.peer = peer;
        }
    }
}
