/*
 * Carries a newly added message together with the DatabaseContext it was added in.
 */
using MobileClient.Data;
using MobileClient.Data.Models;

namespace MobileClient.Messaging
{
    public class MessageAddedEventArgs : DatabaseContextualEventArgs
    {
        public MessageAddedEventArgs(DatabaseContext db, MessageModel message) : base(db)
        {
            Message = message;
        }

        public MessageModel Message { get; }
    }
}
