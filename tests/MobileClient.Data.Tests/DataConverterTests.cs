/*
 * Tests DataConverter, which turns values read from storage into each storage type and rejects
 * values of the wrong kind, and also checks that a DateTime written to a text column reads back
 * the same whatever the current culture. Text, numbers and byte arrays are converted directly;
 * DateTime text uses a fixed seven-digit fraction format.
 */
using System;
using System.Globalization;
using MobileClient.Data;
using Xunit;

namespace MobileClient.Data.Tests
{
    public class DataConverterTests
    {
        [Fact]
        public void ReaderValuesConvertToEachStorageType()
        {
            Assert.Equal(42L, DataConverter.ToInteger("42"));
            Assert.Equal(7L, DataConverter.ToInteger(7));
            Assert.Equal(1.5, DataConverter.ToReal("1.5"));
            Assert.Equal(3.0, DataConverter.ToReal(3L));
            // The fraction .6000000 has seven digits and reads as 600 milliseconds.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, 600), DataConverter.ToDateTime("2020-01-02 03:04:05.6000000"));
            Assert.Equal("2.5", DataConverter.ToText(2.5));
            Assert.Equal(new byte[] { 1, 2 }, DataConverter.ToBlob(new byte[] { 1, 2 }));
            Assert.True(DataConverter.ToBool(1L));
            Assert.False(DataConverter.ToBool("false"));
            // The nullable form passes null through instead of throwing.
            Assert.Null(DataConverter.ToIntegerN(null));
        }

        [Fact]
        public void ValueOfWrongKindIsRefused()
        {
            Assert.Throws<InvalidOperationException>(() => DataConverter.ToInteger("many"));
            Assert.Throws<InvalidOperationException>(() => DataConverter.ToDateTime(12L));
            // A string given to ToBlob yields null, while the other wrong kinds above throw
            // InvalidOperationException.
            Assert.Null(DataConverter.ToBlob("bytes"));
            Assert.False(DataConverter.isBool("maybe"));
        }

        [Fact]
        public void DateTimeInTextColumnReadsBackUnderAnyCulture()
        {
            // A table with one text column and one row whose value is null, built from the
            // in-memory reader.
            var table = new DataTable(new ListReader(new[] { new DataReaderField("When", DataType.Text) }, new object[] { null }));
            var row = table.Rows[0];
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // th-TH uses the Thai Buddhist calendar by default, so any culture-formatted year
                // would differ from the Gregorian one.
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                row.SetDateTime("When", new DateTime(2020, 1, 2, 3, 4, 5));
            }
            finally
            {
                // Restores the caller's culture even if SetDateTime throws, so later tests are not
                // affected.
                CultureInfo.CurrentCulture = culture;
            }

            // The stored text is Gregorian with a seven-digit fraction, whatever the culture was
            // when it was written.
            Assert.Equal("2020-01-02 03:04:05.0000000", row["When"]);
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), row.GetDateTime("When"));
        }
    }
}
