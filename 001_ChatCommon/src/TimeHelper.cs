/*
 * Converts timestamps between round-trip "O" strings, DateTime values and inverted-tick strings.
 * Inverted ticks are DateTime.MaxValue.Ticks minus the value's ticks, zero-padded to 19 digits, so
 * later times sort first as plain text.
 */
using System;
using System.Globalization;

namespace Chat.Common
{
    public static class TimeHelper
    {
        public static string ToInvertedTicks(string dateTime)
        {
            return ToInvertedTicks(ToDateTime(dateTime));
        }

        /// <summary>
        /// Example: a DateTime with 0 ticks gives "3155378975999999999", and DateTime.MaxValue
        /// gives nineteen zeros, the lowest key.
        /// </summary>
        public static string ToInvertedTicks(DateTime dateTime)
        {
            // Transform the values so that the most recent one is the lowest
            return string.Format("{0:D19}", DateTime.MaxValue.Ticks - dateTime.Ticks);
        }

        /// <summary>
        /// new DateTime(ticks) has Kind Unspecified, so the "O" string produced here carries no UTC
        /// or offset suffix.
        /// </summary>
        public static string FromInvertedTicks(string ticks)
        {
            // "Uninverts" the ticks
            return FromDateTime(new DateTime(DateTime.MaxValue.Ticks - long.Parse(ticks)));
        }

        public static DateTime ToDateTime(this string dateTime)
        {
            return DateTime.Parse(dateTime, null, DateTimeStyles.RoundtripKind);
        }

        public static string FromDateTime(DateTime dateTime)
        {
            return dateTime.ToString(Constants.DateTimeFormat);
        }
    }
}
