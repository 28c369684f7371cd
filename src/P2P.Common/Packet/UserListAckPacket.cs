/*
 * Response holding a list of PeerEntity records. GetCommandType returns MSG_USERLOGIN_ACK, the
 * same code that UserLoginAckPacket returns, so only the type tells the two apart.
 */
using System;
using System.Collections.Generic;

namespace P2P.Common.Packet
{
  /// <summary>
  /// response to the user list request packet
  /// </summary>
   [Serializable]
  public class UserListAckPacket : Packet
  {
      private List<PeerEntity> users = new List<PeerEntity>();

      public List<PeerEntity> Users
      {
          get { return this.users; }
          set { this.users = value; }
      }

      /// <summary>
      /// Sets no UserName, which stays null, and keeps the caller's list reference.
      /// </summary>
      public UserListAckPacket(List<PeerEntity> users)
      {
          this.users = users;
      }

      public override int GetCommandType()
      {
          return Command.MSG_USERLOGIN_ACK;
      }
  }
}
