/*
 * Holds the string and string-list helpers used across the shared code: null-tolerant checks,
 * case-insensitive comparison, initials, GUID tests, Markdown rendering and CSV joining.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PAClientShared
{
    public static class StringExtension
    {
        public static bool NotNullEmpty(this string s)
        {
            return !string.IsNullOrEmpty(s);
        }

        public static bool IsNullEmpty(this string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static bool EqualsInsensitive(this string s, string other)
        {
            return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool EqualsInsensitiveTrim(this string s, string other)
        {
            // Both sides are trimmed first, so " Team " equals "team", and two nulls are equal.
            return string.Equals(s?.Trim(), other?.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public static string TrimWhitespaceAndNewlines(this string s)
        {
            // Null becomes an empty string, so callers never get null back.
            return s == null ? string.Empty : s.Trim();
        }

        /// <summary>
        /// The first letters of the first two words, upper-cased: "my circle" gives "MC".
        /// </summary>
        public static string ExtractInitials(this string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return string.Empty;
            // A null separator splits on any whitespace and empty entries are dropped, so "  my
            // circle x" still gives "MC".
            var words = s.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(words.Take(2).Select(w => char.ToUpperInvariant(w[0])));
        }

        public static bool IsGuid(this string s)
        {
            return Guid.TryParse(s, out _);
        }

        public static string MarkdownToHtml(this string s)
        {
            // Null is rendered as an empty document.
            return Markdig.Markdown.ToHtml(s ?? string.Empty);
        }
    }

    public static class ListExtension
    {
        public static string ToCSV(this List<string> list)
        {
            // Null gives an empty string; otherwise items are joined with commas as they are.
            return list == null ? string.Empty : string.Join(",", list);
        }

        public static bool Contains(this List<string> list, string s, bool ignoreCase)
        {
            // A null list contains nothing.
            if (list == null)
                return false;
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return list.Any(item => string.Equals(item, s, comparison));
        }
    }
}
