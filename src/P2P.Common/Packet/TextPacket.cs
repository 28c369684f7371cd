/*
 * Adds a free-text message to the sender name from Packet. The parameterless constructor leaves
 * both of them null, and GetCommandType stays at -1.
 */
namespace P2P.Common.Packet
{
    using System;
    using System.Net.Sockets;

    [Serializable]
    public class TextPacket : Packet
    {
        private string message;

        /// <summary>
        /// Message body associated with the packet.
        /// </summary>
        public string Message
        {
            get { return this.message; }
            set { this.message = value; }
        }

        public TextPacket()
        {
        }

        public TextPacket(string username, string message)
            : base(username)
        {
            this.message = message;
        }
    }
}
