/*
 * Join row linking one room to one user, keyed by the pair of their ids.
 */
namespace MobileClient.Data.Models
{
    public class RoomUserModel
    {
        #region Properties

        public int RoomId { get; set; }

        public RoomModel Room { get; set; }

        public int UserId { get; set; }

        public UserModel User { get; set; }

        #endregion
    }
}
