/*
 * Action names, grouped by feature: registration, push tokens and keep-alive, sending and
 * receipts, fetching, typing, uploads and blocking. They are short lowercase literals;
 * GetPublicKey is "pk", the same text as ArgumentNames.PublicKey, although one names an action and
 * the other an argument.
 */
namespace Chat.Common
{
    // URL: /chat/{methodName}
    public static class MethodNames
    {
        // Registration
        public const string Puzzle = "puzzle";
        public const string Register = "register";
        public const string Delete = "delete";
        public const string Update = "update";

        // Push Notifications
        public const string Token = "token";
        public const string KeepAlive = "keepalive";

        // Upload
        public const string GetPublicKey = "pk";
        public const string Send = "send";
        public const string Receipt = "receipt";
        public const string AcknowledgeReceipt = "ack";

        // Download
        public const string Fetch = "fetch";

        // Typing
        public const string Typing = "typing";

        // Uploading
        public const string Upload = "upload";

        // Blocking
        public const string Block = "block";
        public const string Unblock = "unblock";
    }
}
