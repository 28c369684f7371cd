// Stand-in for the router's UPnP port mapping: no router or UPnP device is here,
// so the mappings are kept in this process's memory only.
using System.Collections.Generic;
using System.Net.Sockets;

namespace P2P.Client
{
    public static class NAT
    {
        private static Dictionary<KeyValuePair<int, ProtocolType>, string> mappings = new Dictionary<KeyValuePair<int, ProtocolType>, string>();

        public static bool AddPortMapping(int port, ProtocolType protocol, string description)
        {
            lock (mappings)
            {
                mappings[new KeyValuePair<int, ProtocolType>(port, protocol)] = description;
            }
            return true;
        }

        public static bool DeletePortMapping(int port, ProtocolType protocol)
        {
            lock (mappings)
            {
                return mappings.Remove(new KeyValuePair<int, ProtocolType>(port, protocol));
            }
        }
    }
}
