/*
 * Fixed short string keys, grouped by purpose, that name request arguments; as compile-time consts
 * their literal text is copied into any code that uses them, so renaming one means rebuilding that
 * code.
 */
namespace Chat.Common
{
    public static class ArgumentNames
    {
        // Self-identification
        public const string DeviceId = "d";
        public const string UserKey = "k";

        // Registration
        public const string Username = "n";

        // Message Fetching
        public const string MessageContinuationKey = "mck";
        public const string ReceiptContinuationKey = "rck";

        // Blocking
        public const string BlockedUsername = "bn";

        // Other User Identification
        public const string PublicKey = "pk";

        // Notification Service
        public const string ServiceName = "sn";
        public const string ServiceId = "sid";
    }
}
