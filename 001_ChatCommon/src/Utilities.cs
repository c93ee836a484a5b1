/*
 * Lowercases usernames and converts byte arrays to and from base64url. Encoding makes standard
 * Base64, drops the trailing '=' padding by keeping the text before the first '=', and swaps '+'
 * for '-' and '/' for '_'. Decoding reverses the swaps and restores the padding before
 * Convert.FromBase64String. Both directions return null for null input.
 */
using System;

namespace Chat.Common
{
    public static class Utilities
    {
        public static string Normalize(string username)
        {
            return username.ToLowerInvariant();
        }

        public static string EncodeBase64Url(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            return Convert
                .ToBase64String(bytes)
                .Split('=')[0]
                .Replace('+', '-')
                .Replace('/', '_');
        }

        public static string ToBase64Url(this byte[] bytes)
        {
            return EncodeBase64Url(bytes);
        }

        public static byte[] DecodeBase64Url(string base64Url)
        {
            if (base64Url == null)
            {
                return null;
            }

            string incoming =
                base64Url
                    .Replace('-', '+')
                    .Replace('_', '/');

            // Unpadded base64url lengths modulo 4 can only be 0, 2 or 3. For example, one byte
            // encodes to 2 characters and needs "==", and two bytes encode to 3 characters and
            // need "=". No byte count gives a remainder of 1, so that case is rejected.
            switch (incoming.Length % 4)
            {
                case 0:
                    break;

                case 2:
                    incoming += "==";
                    break;

                case 3:
                    incoming += "=";
                    break;

                default:
                    throw new ArgumentException(
                        "Invalid length",
                        nameof(base64Url));
            }

            return Convert.FromBase64String(incoming);
        }
    }
}
