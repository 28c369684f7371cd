/*
 * Describes one peer: its user name, two network endpoints and an activity value. It travels
 * inside the login, list, connection and activity-query packets.
 */
namespace P2P.Common.Packet
{
    using System;
    using System.Net;

    [Serializable]
    public class PeerEntity
    {
        private string userName;
        /// <summary>
        /// The binder in UtilityHelper.Deserialize admits IPEndPoint and IPAddress, which these two
        /// endpoint fields need.
        /// </summary>
        private IPEndPoint remoteEndPoint = null;
        private IPEndPoint p2pAddress;
        private double activeTime;

        public string UserName
        {
            get { return this.userName; }
            set { this.userName = value; }
        }

        public IPEndPoint RemoteEndPoint
        {
            get { return remoteEndPoint; }
            set { remoteEndPoint = value; }
        }

        public IPEndPoint P2PAddress
        {
            get { return this.p2pAddress; }
            set { this.p2pAddress = value; }
        }

        public double ActiveTime
        {
            get { return this.activeTime; }
            set { this.activeTime = value; }
        }

        public PeerEntity()
        {
        }
    }
}
