/*
 * Abstract base of the packet classes, holding the sending user's name and a command code that
 * subclasses override; the default code of -1 matches no Command constant.
 */
namespace P2P.Common.Packet
{
    using System;

    [Serializable]
    public abstract class Packet
    {
        private string _userName;

        public virtual int GetCommandType()
        {
            return -1;
        }

        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public Packet()
        {
        }

        public Packet(string username)
        {
            this.UserName = username;
        }
    }
}
