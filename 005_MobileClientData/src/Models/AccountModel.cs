/*
 * Stores one account, with its name, pass key and key pair, plus the rooms and users that belong
 * to it through their AccountId.
 */
using System.Collections.Generic;

namespace MobileClient.Data.Models
{
    public class AccountModel
    {
        #region Properties

        public int Id { get; set; }

        public string Name { get; set; }

        public string PassKey { get; set; }

        public byte[] PublicKey { get; set; }

        public byte[] PrivateKey { get; set; }

        // Navigation Properties
        public List<RoomModel> Rooms { get; set; }
        public List<UserModel> Users { get; set; }

        #endregion
    }
}
