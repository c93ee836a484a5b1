/*
 * Converts stored values to the storage types integer, real, date-time, text, blob and bool by
 * handing them to DataConverter2, and builds three layers on top of that. The plain converters
 * forward each value and read Value from the result for the value types. The ...N variants turn a
 * null input straight into null before converting. The IDataReader and DataRow extension methods
 * read a named field, keep null as null and run the matching converter, while the Default getters
 * swap a null for the type's default or a value the caller gives. The DataRow setters write
 * through the row indexer, and SetDateTime alone changes the stored form, for Text columns.
 */
using System;
using System.Collections.Generic;

namespace MobileClient.Data
{
    /// <summary>
    /// This class provides methods for converting values to storage types.
    /// </summary>
    public static class DataConverter
    {
        // Public converting methods

        public static long ToInteger(object value)
        {
            // For the value-type converters the result from DataConverter2 is read through Value,
            // so a conversion that yields no value surfaces as an exception here rather than as a
            // default.
            return DataConverter2.ToInteger(value).Value;
        }

        public static double ToReal(object value)
        {
            return DataConverter2.ToReal(value).Value;
        }

        public static DateTime ToDateTime(object value)
        {
            return DataConverter2.ToDateTime(value).Value;
        }

        public static string ToText(object value)
        {
            // Text and blob results are reference types and are passed back as DataConverter2
            // returns them, without reading a Value.
            return DataConverter2.ToText(value);
        }

        public static byte[] ToBlob(object value)
        {
            return DataConverter2.ToBlob(value);
        }

        public static bool ToBool(object value)
        {
            return DataConverter2.ToBool(value).Value;
        }

        // Public converting methods (Nullable)

        public static long? ToIntegerN(object value)
        {
            // Null is handled before the non-nullable converter runs, so a missing value becomes
            // null and never reaches the Value read. Any other input, including one that cannot be
            // converted, still goes on to ToInteger.
            if (value == null)
            {
                return null;
            }

            return ToInteger(value);
        }

        public static double? ToRealN(object value)
        {
            if (value == null)
            {
                return null;
            }

            return ToReal(value);
        }

        public static DateTime? ToDateTimeN(object value)
        {
            if (value == null)
            {
                return null;
            }

            return ToDateTime(value);
        }

        public static string ToTextN(object value)
        {
            // ToText needs no Value read, so this check only makes null return null without
            // calling DataConverter2 at all.
            if (value == null)
            {
                return null;
            }

            return ToText(value);
        }

        public static byte[] ToBlobN(object value)
        {
            if (value == null)
            {
                return null;
            }

            return ToBlob(value);
        }

        public static bool? ToBoolN(object value)
        {
            if (value == null)
            {
                return null;
            }

            return ToBool(value);
        }
        /// <summary>
        /// The catch takes every exception type and returns false, so a false result does not tell
        /// a value that converts to false from one that cannot be converted. The result is never
        /// null despite the bool? return type. Unlike the ...N methods, a null input is not checked
        /// first and goes straight to ToBool.
        /// </summary>
        public static bool? isBool(object value)
        {
            try
            {
                return ToBool(value);
            }
            catch
            {
                return false;
            }
        }

        // IDataReader extension methods

        public static long GetIntegerDefault(this IDataReader dataReader, string columnName)
        {
            // An extension method can be called on a null receiver without a
            // NullReferenceException, so each helper checks the receiver itself and names it in
            // the exception.
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            // GetValueOrDefault turns a null field into 0. For example, a null field gives 0 here
            // but 5 from GetIntegerDefault(reader, name, 5), so use that overload when 0 is a real
            // stored number.
            return dataReader.GetInteger(columnName).GetValueOrDefault();
        }

        public static long GetIntegerDefault(this IDataReader dataReader, string columnName, long defaultValue)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            return dataReader.GetInteger(columnName) ?? defaultValue;
        }

        public static long? GetInteger(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            // The name is first resolved to a position through GetFieldIndex, and the reader is
            // then indexed by that position.
            var value = dataReader[dataReader.GetFieldIndex(columnName)];
            // A null field returns null without calling the converter, the same result ToIntegerN
            // would give.
            return value == null ? (long?)null : ToInteger(value);
        }

        public static double GetRealDefault(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            // As with integers, a null field gives the type's default, here 0.0.
            return dataReader.GetReal(columnName).GetValueOrDefault();
        }

        public static double GetRealDefault(this IDataReader dataReader, string columnName, double defaultValue)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            return dataReader.GetReal(columnName) ?? defaultValue;
        }

        public static double? GetReal(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            var value = dataReader[dataReader.GetFieldIndex(columnName)];
            return value == null ? (double?)null : ToReal(value);
        }

        public static DateTime GetDateTimeDefault(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            // The default of DateTime is DateTime.MinValue, so a null field reads as that value
            // instead of failing.
            return dataReader.GetDateTime(columnName).GetValueOrDefault();
        }

        public static DateTime GetDateTimeDefault(this IDataReader dataReader, string columnName, DateTime defaultValue)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            // Here a null field gives the caller's value instead of DateTime.MinValue.
            return dataReader.GetDateTime(columnName) ?? defaultValue;
        }

        public static DateTime? GetDateTime(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            var value = dataReader[dataReader.GetFieldIndex(columnName)];
            return value == null ? (DateTime?)null : ToDateTime(value);
        }

        public static string GetText(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            var value = dataReader[dataReader.GetFieldIndex(columnName)];
            // Text and blob readers have no Default form and return null for a null field.
            return value == null ? null : ToText(value);
        }

        public static byte[] GetBlob(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            var value = dataReader[dataReader.GetFieldIndex(columnName)];
            return value == null ? null : ToBlob(value);
        }

        public static bool GetBoolDefault(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            // A null field reads as false, the same as a stored false.
            return dataReader.GetBool(columnName).GetValueOrDefault();
        }

        public static bool GetBoolDefault(this IDataReader dataReader, string columnName, bool defaultValue)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            return dataReader.GetBool(columnName) ?? defaultValue;
        }

        public static bool? GetBool(this IDataReader dataReader, string columnName)
        {
            if (dataReader == null)
            {
                throw new ArgumentNullException("dataReader");
            }

            var value = dataReader[dataReader.GetFieldIndex(columnName)];
            return value == null ? (bool?)null : ToBool(value);
        }

        // DataRow Extension Methods

        public static long GetIntegerDefault(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return dataRow.GetInteger(columnName).GetValueOrDefault();
        }

        public static long GetIntegerDefault(this DataRow dataRow, string columnName, long defaultValue)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return dataRow.GetInteger(columnName) ?? defaultValue;
        }

        public static long? GetInteger(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            // The DataRow getters follow the IDataReader ones, but they read by name through the
            // row indexer instead of resolving a position first.
            var value = dataRow[columnName];
            return value == null ? (long?)null : ToInteger(value);
        }

        public static void SetInteger(this DataRow dataRow, string columnName, long? value)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            // A long? without a value boxes to a null reference, so the row receives null. A
            // present value is boxed as a plain long, not as a long?.
            dataRow[columnName] = value;
        }

        public static double GetRealDefault(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return dataRow.GetReal(columnName).GetValueOrDefault();
        }

        public static double GetRealDefault(this DataRow dataRow, string columnName, double defaultValue)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return dataRow.GetReal(columnName) ?? defaultValue;
        }

        public static double? GetReal(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            var value = dataRow[columnName];
            return value == null ? (double?)null : ToReal(value);
        }

        public static void SetReal(this DataRow dataRow, string columnName, double? value)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            // This helper does no conversion of its own; the value goes to the row indexer as
            // given.
            dataRow[columnName] = value;
        }

        public static DateTime GetDateTimeDefault(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return dataRow.GetDateTime(columnName).GetValueOrDefault();
        }

        public static DateTime GetDateTimeDefault(this DataRow dataRow, string columnName, DateTime defaultValue)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return dataRow.GetDateTime(columnName) ?? defaultValue;
        }

        public static DateTime? GetDateTime(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            var value = dataRow[columnName];
            return value == null ? (DateTime?)null : ToDateTime(value);
        }

        public static void SetDateTime(this DataRow dataRow, string columnName, DateTime? value)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            // The column's DataType decides the stored form. Text columns get a fixed-width string
            // with seven fractional digits, which keeps the full tick precision of DateTime, so
            // the ordinal order of two such strings follows their time order. Every other column
            // type receives the DateTime itself.
            if (dataRow.ParentTable.Columns[columnName].DataType == DataType.Text)
            {
                // The format uses the invariant culture's calendar and separators, and keeps no
                // time-zone or Kind information.
                dataRow[columnName] = value == null ? null : value.Value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                // Non-text columns get the DateTime? as it is, and a value of null boxes to a null
                // reference.
                dataRow[columnName] = value;
            }
        }

        public static string GetText(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            var value = dataRow[columnName];
            return value == null ? null : ToText(value);
        }

        public static void SetText(this DataRow dataRow, string columnName, string value)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            dataRow[columnName] = value;
        }

        public static byte[] GetBlob(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            var value = dataRow[columnName];
            return value == null ? null : ToBlob(value);
        }

        public static void SetBlob(this DataRow dataRow, string columnName, byte[] value)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            dataRow[columnName] = value;
        }

        public static bool GetBoolDefault(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return dataRow.GetBool(columnName).GetValueOrDefault();
        }

        public static bool GetBoolDefault(this DataRow dataRow, string columnName, bool defaultValue)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            return dataRow.GetBool(columnName) ?? defaultValue;
        }

        public static bool? GetBool(this DataRow dataRow, string columnName)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            var value = dataRow[columnName];
            // Only a null field gives null; any other stored value is passed to ToBool, along with
            // whatever exception that raises.
            return value == null ? (bool?)null : ToBool(value);
        }

        public static void SetBool(this DataRow dataRow, string columnName, bool? value)
        {
            if (dataRow == null)
            {
                throw new ArgumentNullException("dataRow");
            }

            // As with the other setters, a bool? without a value writes null, and the row is the
            // only thing checked here.
            dataRow[columnName] = value;
        }
    }
}
