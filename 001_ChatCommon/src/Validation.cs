using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Chat.Common
{
    public static class Validation
    {
        public const int UsernameMinLength = 4;
        public const int UsernameMaxLength = 12;

        /// <summary>
        /// Entries are matched as substrings against already lowercased names, so they must stay
        /// lowercase. The duplicate "facebook" has no effect.
        /// </summary>
        private static readonly List<string> Disallowed = new List<string>
        {
            // Any form of chat noir (reserved for admins ideally)
            "chat",
            "noir",

            // Reserved for admins
            "admin",
            "sys",

            // Reserved for alerts
            "broadcast",

            // Reserved for updates
            "control",

            // Reserved for admin
            "root",

            // Legal words
            "legal",

            // Reserved for admin
            "master",

            // Reserved for future uses
            "invite",
            "friend",
            "follow",
            "facebook",
            "download",

            // Reserved for auth
            "connect",
            "auth",

            // Reserved for messages
            "message",

            // Reserved for uh... okay
            "help",
            "account",
            "alert",
            "warning",
            "test",
            "skuldiggery",
            "skulduggery",
            "critical",
            "emergency",
            "status",
            "application",
            "notification",
            "notify",
            "network",
            "private",
            "direct",

            // Reserved for companies
            "apple",
            "google",
            "microsoft",
            "facebook",

            // Reserved for updates
            "update"
        };

        /// <summary>
        /// Trims, lowercases and keeps only ASCII letters and digits, then cuts the result to
        /// UsernameMaxLength. "  Bob_Smith99!" becomes "bobsmith99". The result may still be
        /// shorter than UsernameMinLength or contain a disallowed word.
        /// </summary>
        public static string GetCleanUsername(string username)
        {
            char[] usernameCharArray = username
                // Trim whitespace
                .Trim()

                // Convert to lowercase
                .ToLowerInvariant()

                // Get rid of crap
                .Where(c => char.IsLetterOrDigit(c) &&
                            IsAscii(c))

                // Convert back to char[]
                .ToArray();


            int maxLength = Math.Min(usernameCharArray.Length, UsernameMaxLength);

            return new string(usernameCharArray, 0, maxLength);
        }

        // Used for persistence
        public static void ValidateDeviceId(string deviceId)
        {
            // The decoded value must be exactly 32 bytes, which is 43 characters of unpadded
            // URL-safe Base64. Null input throws here because the decoder returns null.
            if (Utilities.DecodeBase64Url(deviceId).Length != Constants.DeviceIdLength)
            {
                throw new ArgumentException("Invalid Device ID");
            }
        }

        // Used for persistence
        public static void ValidatePublicKey(string publicKey)
        {
            // Only a null string gives null, so this rejects null, while malformed Base64 makes
            // the decoder throw instead.
            if (Utilities.DecodeBase64Url(publicKey) == null)
            {
                throw new ArgumentException("Invalid public key");
            }
        }

        // Used for persistence, but more relaxed to give error messages in UI
        public static void ValidateUsername(string username)
        {
            // Checks run in this order so the UI shows the first rule broken. Null input throws.
            if (username.Any(char.IsUpper))
            {
                throw new ArgumentException("Uppercase characters not allowed");
            }

            if (username.Length < UsernameMinLength)
            {
                throw new ArgumentException("Too short");
            }

            if (username.Length > UsernameMaxLength)
            {
                throw new ArgumentException("Too long");
            }

            // char.IsLetterOrDigit accepts non-ASCII letters, so the separate ASCII check below is
            // still needed.
            if (!username.All(char.IsLetterOrDigit))
            {
                throw new ArgumentException("Must contain only letters and numbers");
            }

            if (!IsAscii(username))
            {
                throw new ArgumentException("Username can only contain english characters (for now)");
            }
            // Rejects any username that contains a reserved word anywhere in it, so "mychatpal"
            // fails because of "chat".
            if (Disallowed.Any(username.Contains))
            {
                throw new ArgumentException("Invalid name");
            }
        }

        private static bool IsAscii(string value)
        {
            // Each UTF-8 byte maps to one char only when every char is ASCII.
            return Encoding.UTF8.GetBytes(value).Length == value.Length;
        }

        private static bool IsAscii(char c)
        {
            return c < 128;
        }
    }
}
