/*
 * Stores one room of an account; its members are RoomUserModel rows, and Name is the identifier
 * that GetOrCreateRoomAsync looks up.
 */
using System.Collections.Generic;

namespace MobileClient.Data.Models
{
    public class RoomModel
    {
        #region Properties

        public int Id { get; set; }

        public int AccountId { get; set; }

        public AccountModel Account { get; set; }

        public string Name { get; set; }

        public List<RoomUserModel> Users { get; set; }

        public List<MessageModel> Messages { get; set; }

        public int UnreadMessageCount { get; set; }

        #endregion
    }
}
