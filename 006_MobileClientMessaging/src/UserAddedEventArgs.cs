/*
 * Event data for a user added to a room, carrying the room id, the UserModel and the
 * DatabaseContext passed to the base.
 */
using MobileClient.Data;
using MobileClient.Data.Models;

namespace MobileClient.Messaging
{
    public class UserAddedEventArgs : DatabaseContextualEventArgs
    {
        public UserAddedEventArgs(DatabaseContext db, int roomId, UserModel user) : base(db)
        {
            RoomId = roomId;
            User = user;
        }

        public int RoomId { get; }

        public UserModel User { get; }
    }
}
