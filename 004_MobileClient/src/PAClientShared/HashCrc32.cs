using System;
using System.Security.Cryptography;
using System.Text;

namespace PAClientShared
{
    public static class HashCrc32
    {
        /// <summary>
        /// The MD5 of the string's UTF-8 bytes as lower-case hex; used as a file name.
        /// </summary>
        public static string GetMD5ForString(string s)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s ?? string.Empty))).ToLowerInvariant();
        }
    }
}
