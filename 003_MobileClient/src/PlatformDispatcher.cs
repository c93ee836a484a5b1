/*
 * Lets platform-specific code notify shared code through static events: a caller invokes a Trigger
 * method, which wraps its arguments in an event-args object and raises the matching event with a
 * null sender. Handlers run synchronously on the calling thread, and a trigger with no subscribers
 * does nothing. Because the events are static, each subscriber stays referenced until it
 * unsubscribes.
 */
using System;

namespace MobileClient
{
    public static class PlatformDispatcher
    {
#region DEVICE_ID_UPDATED
        public static event EventHandler<DeviceIdUpdateEventArgs> DeviceIdUpdated;
        public static void TriggerDeviceIdUpdated(string deviceId)
        {
            // The null-conditional Invoke reads the delegate once, so a handler removed between
            // the check and the call cannot cause a null reference.
            DeviceIdUpdated?.Invoke(null, new DeviceIdUpdateEventArgs(deviceId));
        }
#endregion


#region NOTIFICATION_TOKEN_UPDATED
        public static event EventHandler<NotificationTokenEventArgs> NotificationTokenUpdated;
        public static void TriggerNotificationTokenUpdated(string serviceName, string token)
        {
            NotificationTokenUpdated?.Invoke(null, new NotificationTokenEventArgs(serviceName, token));
        }
#endregion


#region NOTIFICATION_TAPPED
        public static event EventHandler<NotificationTappedEventArgs> NotificationTapped;
        public static void TriggerNotificationTapped(Chat.Messaging.Notification notification)
        {
            NotificationTapped?.Invoke(null, new NotificationTappedEventArgs(notification));
        }
#endregion


#region USER_ADDED
        public static event EventHandler<UserAddedEventArgs> UserAdded;
        public static void TriggerUserAdded(string username, string passKey, byte[] privateKey)
        {
            UserAdded?.Invoke(null, new UserAddedEventArgs(username, passKey, privateKey));
        }
#endregion


#region UNIVERSAL_LINK_OPENED
        public static event EventHandler<UniversalLinkOpenedEventArgs> UniversalLinkOpened;
        public static void TriggerUniversalLinkOpened(Uri uri)
        {
            UniversalLinkOpened?.Invoke(null, new UniversalLinkOpenedEventArgs(uri));
        }
#endregion


#region USER_KEY_UPDATED
        public static event EventHandler<UserKeyChangedEventArgs> UserKeyUpdated;
        /// <summary>
        /// The key array reaches handlers through UserKeyChangedEventArgs without being copied, so
        /// the caller and every handler share the same array.
        /// </summary>
        public static void TriggerUserKeyUpdated(string account, string username, byte[] key)
        {
            UserKeyUpdated?.Invoke(null, new UserKeyChangedEventArgs(account, username, key));
        }
#endregion


#region SCREENSHOT_TAKEN
        /// <summary>
        /// This event carries no data, so handlers receive EventArgs.Empty.
        /// </summary>
        public static event EventHandler ScreenshotTaken;
        public static void TriggerScreenshotTaken()
        {
            ScreenshotTaken?.Invoke(null, EventArgs.Empty);
        }
#endregion
    }
}
