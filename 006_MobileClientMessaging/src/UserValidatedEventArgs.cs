/*
 * Event data naming a validated user, with the DatabaseContext passed through to the base class.
 */
using MobileClient.Data;

namespace MobileClient.Messaging
{
    public class UserValidatedEventArgs : DatabaseContextualEventArgs
    {
        public UserValidatedEventArgs(DatabaseContext db, string name) : base(db)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
