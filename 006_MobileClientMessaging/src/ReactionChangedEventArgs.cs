/*
 * Event data for a reaction change in a room: the message, the sender, the emoji and an Originated
 * flag, with the DatabaseContext passed to the base class; every value is read-only.
 */
using MobileClient.Data;

namespace MobileClient.Messaging
{
    public class ReactionChangedEventArgs : DatabaseContextualEventArgs
    {
        public ReactionChangedEventArgs(DatabaseContext db, int roomId, string messageId, string from, string emoji, bool originated) : base(db)
        {
            RoomId = roomId;
            MessageId = messageId;
            From = from;
            Emoji = emoji;
            Originated = originated;
        }

        public int RoomId { get; }
        public string MessageId { get; }
        public string From { get; }
        public string Emoji { get; }
        public bool Originated { get; }
    }
}
