namespace P2P.Common
{
    /// <summary>
    /// A set of command constants used in P2P system
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Packets that don't override GetCommandType report -1, a value outside this set.
        /// </summary>
        public const int MSG_USERLOGIN = 1;//Register a user to the server
        public const int MSG_GETUSERLIST = 2; //Get user list from a server
        public const int MSG_P2PCONNECT = 3;//Try to connect with the selected user
        public const int MSG_USERLOGOUT = 4; //Logout a peer from a server
        public const int MSG_USERACTIVEQUERY = 5; //perform an activity check for a user or self
        public const int MSG_USERLOGIN_ACK = 6; //confirming that that user has been logged in
    }
}
