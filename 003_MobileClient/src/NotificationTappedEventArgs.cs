/*
 * Event data carrying the tapped Chat.Messaging notification, set at construction and read-only
 * afterwards.
 */
using System;

namespace MobileClient
{
    public class NotificationTappedEventArgs : EventArgs
    {
        public NotificationTappedEventArgs(Chat.Messaging.Notification notification)
        {
            Notification = notification;
        }

        public Chat.Messaging.Notification Notification { get; }
    }
}
