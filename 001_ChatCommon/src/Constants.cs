/*
 * Shared settings for the program: an ID length, a header name, notification service names, a date
 * format, chat limits, SignalR method names, shared storage names, the server address,
 * notification hub settings and time thresholds. All are compile-time consts except BaseUri, a
 * settable static property, and the three TimeSpan values, which are static readonly fields
 * created once when the class is first used.
 */
using System;

namespace Chat.Common
{
    /// <summary>
    /// Const values are copied into each assembly that reads them, so changing one, such as the hub
    /// name or connection string, only takes effect after every such assembly is rebuilt.
    /// </summary>
    public static class Constants
    {
        // Length of Device ID
        public const int DeviceIdLength = 32;

        // HTTP Headers
        public const string DeviceIdName = "DeviceId";

        // Notification Service Names

        public const string AppleNotificationServiceName = "apns";
        public const string AndroidNotificationServiceName = "fcm";

        // DateTime Formatting
        public const string DateTimeFormat = "O";

        // Symmetric Encryption Parameters
        public const int SymmetricKeySize = 32;

        // Chat Parameters
        public const int MaxMessageLength = 1024;
        public const int MaxPhotoCount = 5;

        // SignalR Method Names
        public const string SignalRMessageMethodName = "message";
        public const string SignalRTypingMethodName = "typing";
        public const string SignalRReceiptsMethodName = "receipts";

        // Cross Platform Parameters
        public const string AppGroupName = "group.chatnoir";
        public const string SharedUnreadCountKey = "unreadCount";
        public const string SharedInboxFolderName = "Inbox";
        public const string SharedSettingsFolderName = "Settings";
        public const string SharedUsersFolderName = "Settings";
        public const string SharedDeviceIdName = "DeviceId";
        public const string FetchTerminationIndicator = "-";

        // Server Parameters
        // A setting: the host points it at the server it uses.
        public static string BaseUri { get; set; } = "https://messaging-server.example";

        // Notification Hub Parameters
        public const string NotificationHubName = "YOUR_NOTIFICATION_HUB_NAME";
        public const string NotificationHubListenConnectionString = "Endpoint=sb://messaging-hub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_SHARED_ACCESS_KEY";

        // App Parameters
        public const int MaxAccountCount = 3;

        public const string SignalRHubName = "chathub";

        // Time Parameters
        public static readonly TimeSpan SomeTimeHasPassedThreshold = TimeSpan.FromSeconds(60);
        /// <summary>
        /// These are static readonly rather than const because C# allows const only for primitive
        /// types, strings and enums, not TimeSpan; the values are 60 seconds and one day.
        /// </summary>
        public static readonly TimeSpan LotsOfTimeHasPassed = TimeSpan.FromDays(1);
        public static readonly TimeSpan FetchCooldown = TimeSpan.FromSeconds(5);
    }
}
