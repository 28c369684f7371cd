/*
 * Round-trips a login answer holding one user through Serialize and Deserialize and compares the
 * name and endpoint. It also serializes a Hashtable and a Dictionary and checks that Deserialize
 * rejects each of them with a SerializationException.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using P2P.Common;
using P2P.Common.Packet;
using Xunit;

namespace P2P.Tests
{
    public class UtilityHelperTests
    {
        [Fact]
        public void RoundTripsAPacketWithItsUsersAndRefusesOtherTypes()
        {
            var peer = new PeerEntity { UserName = "alice", RemoteEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 4000) };
            var data = UtilityHelper.Serialize(new UserLoginAckPacket(new List<PeerEntity> { peer }));

            var received = ((UserLoginAckPacket)UtilityHelper.Deserialize(data)).Users.Single();
            Assert.Equal("alice", received.UserName);
            Assert.Equal(peer.RemoteEndPoint, received.RemoteEndPoint);

            Assert.Throws<SerializationException>(() => UtilityHelper.Deserialize(UtilityHelper.Serialize(new Hashtable())));
            Assert.Throws<SerializationException>(() => UtilityHelper.Deserialize(UtilityHelper.Serialize(new Dictionary<string, string>())));
        }
    }
}
