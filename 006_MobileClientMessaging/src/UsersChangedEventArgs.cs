/*
 * Event data with no fields beyond the DatabaseContext kept by the base.
 */
using MobileClient.Data;

namespace MobileClient.Messaging
{
    public class UsersChangedEventArgs : DatabaseContextualEventArgs
    {
        public UsersChangedEventArgs(DatabaseContext db) : base(db)
        {
        }
    }
}
