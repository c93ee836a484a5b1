/*
 * Event data pairing a notification service name with its token, both set at construction and
 * read-only afterwards.
 */
using System;

namespace MobileClient
{
    public class NotificationTokenEventArgs : EventArgs
    {
        public NotificationTokenEventArgs(string serviceName, string token)
        {
            ServiceName = serviceName;
            Token = token;
        }

        public string ServiceName { get; }
        public string Token { get; }
    }
}
