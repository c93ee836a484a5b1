/*
 * Maps null or empty strings to null and returns all other strings unchanged.
 */
namespace Chat.Common
{
    public static class Extensions
    {
        public static string NullIfEmpty(this string s)
        {
            return string.IsNullOrEmpty(s) ? null : s;
        }
    }
}
