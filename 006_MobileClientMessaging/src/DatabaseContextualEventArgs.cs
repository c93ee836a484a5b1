using System;
using MobileClient.Data;

namespace MobileClient.Messaging
{
    /// <summary>
    /// Hands handlers the database context the event was raised in.
    /// </summary>
    public class DatabaseContextualEventArgs : EventArgs
    {
        public DatabaseContextualEventArgs(DatabaseContext db)
        {
            DatabaseContext = db;
        }

        public DatabaseContext DatabaseContext { get; }
    }
}
