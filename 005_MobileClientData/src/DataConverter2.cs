/*
 * Converts raw values read from storage into integer, real, date, text, blob and boolean form.
 * Each method classifies the value by its runtime type and converts only the kinds it knows.
 * Anything else, including null, gives null rather than an exception. Text conversions always use
 * the invariant culture, so results do not depend on the device language.
 */
using System;
using System.Globalization;

namespace MobileClient.Data
{
	/// <summary>
	/// Converts the values a reader gives to the storage types; a value of another kind gives null.
	/// </summary>
	public static class DataConverter2
	{
		// The text form DataConverter.SetDateTime writes; reading also takes fewer fraction digits.
		private const string dateTimeFormat = "yyyy-MM-dd HH:mm:ss.fffffff";

		private const string dateTimeParseFormat = "yyyy-MM-dd HH:mm:ss.FFFFFFF";

		/// <summary>
		/// Null has no type, so it maps to Unknown and every converter returns null for it.
		/// </summary>
		private static DataType KindOf(object value)
		{
			return value == null ? DataType.Unknown : DataTypeUtils.TypeToDataType(value.GetType());
		}

		/// <summary>
		/// A real value gives null here rather than being rounded. Text must be a whole number: "
		/// 42" gives 42, while "4.2" gives null.
		/// </summary>
		public static long? ToInteger(object value)
		{
			long result;

			switch (KindOf(value))
			{
				case DataType.Integer:
					return Convert.ToInt64(value, CultureInfo.InvariantCulture);
				case DataType.Bool:
					return (bool)value ? 1 : 0;
				case DataType.Text:
					return long.TryParse((string)value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : (long?)null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Booleans give null here, unlike ToInteger. Text such as "1e3" is accepted and gives
		/// 1000.
		/// </summary>
		public static double? ToReal(object value)
		{
			double result;

			switch (KindOf(value))
			{
				case DataType.Integer:
				case DataType.Real:
					return Convert.ToDouble(value, CultureInfo.InvariantCulture);
				case DataType.Text:
					return double.TryParse((string)value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : (double?)null;
				default:
					return null;
			}
		}

		/// <summary>
		/// Text must match the parse format exactly; the DateTime read this way has an unspecified
		/// kind.
		/// </summary>
		public static DateTime? ToDateTime(object value)
		{
			DateTime result;

			switch (KindOf(value))
			{
				case DataType.DateTime:
					return (DateTime)value;
				case DataType.Text:
					return DateTime.TryParseExact((string)value, dateTimeParseFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out result) ? result : (DateTime?)null;
				default:
					return null;
			}
		}

		public static string ToText(object value)
		{
			switch (KindOf(value))
			{
				case DataType.Text:
					return (string)value;
				case DataType.DateTime:
					// Always written with seven fraction digits, which ToDateTime reads back.
					return ((DateTime)value).ToString(dateTimeFormat, CultureInfo.InvariantCulture);
				case DataType.Integer:
				case DataType.Real:
				case DataType.Bool:
					// Booleans become "True" or "False", which ToBool parses back.
					return Convert.ToString(value, CultureInfo.InvariantCulture);
				default:
					return null;
			}
		}

		public static byte[] ToBlob(object value)
		{
			// Only a byte array passes; text or any other type gives null.
			return value as byte[];
		}

		/// <summary>
		/// Tries bool, then "true" or "false" text in any case, then a whole number: "2" gives
		/// true, "0" gives false, and "abc" or a real value gives null.
		/// </summary>
		public static bool? ToBool(object value)
		{
			bool result;

			if (value is bool)
				return (bool)value;

			if (value is string && bool.TryParse((string)value, out result))
				return result;

			var number = ToInteger(value);
			return number.HasValue ? number.Value != 0 : (bool?)null;
		}
	}
}
