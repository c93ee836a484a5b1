/*
 * Stores one user known to an account, looked up by Name within that account. It joins rooms
 * through RoomUserModel rows and may hold one KeyModel plus its own key bytes and flags.
 */
using System.Collections.Generic;

namespace MobileClient.Data.Models
{
    public class UserModel
    {
        #region Properties

        public int Id { get; set; }

        public int AccountId { get; set; }

        public AccountModel Account { get; set; }

        public List<RoomUserModel> Rooms { get; set; }

        public string Name { get; set; }

        public KeyModel Key { get; set; }

        public byte[] PublicKey { get; set; }

        public byte[] DerivedSharedKey { get; set; }

        public bool IsValid { get; set; }

        public bool IsBlocked { get; set; }

        #endregion
    }
}
