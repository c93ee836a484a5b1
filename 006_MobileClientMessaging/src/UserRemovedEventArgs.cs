/*
 * Event data for a user removed from a room, identified by name only, alongside the room id and
 * DatabaseContext.
 */
using MobileClient.Data;

namespace MobileClient.Messaging
{
    public class UserRemovedEventArgs : DatabaseContextualEventArgs
    {
        public UserRemovedEventArgs(DatabaseContext db, int roomId, string name) : base(db)
        {
            RoomId = roomId;
            Name = name;
        }

        public int RoomId { get; }

        public string Name { get; }
    }
}
