/*
 * Stores one key of a user, found by its KeyId and tied to that user by UserId.
 */
namespace MobileClient.Data.Models
{
    public class KeyModel
    {
        #region Properties

        public int Id { get; set; }

        public string KeyId { get; set; }

        public byte[] Key { get; set; }

        public int UserId { get; set; }

        public UserModel User { get; set; }

        #endregion
    }
}
