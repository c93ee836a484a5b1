/*
 * Serves rows of objects held in memory through IDataReader, so DataTable tests can load a known
 * schema and known rows without a database. Read moves a cursor from before the first row, and the
 * indexer reads the field at that cursor. People builds the two-column reader most tests use.
 */
using System;
using System.Linq;
using MobileClient.Data;

namespace MobileClient.Data.Tests
{
    /// <summary>
    /// Reader over rows held in memory.
    /// </summary>
    class ListReader : IDataReader
    {
        readonly DataReaderField[] fields;
        readonly object[][] rows;
        /// <summary>
        /// Starts before the first row, so Read has to be called once before any value can be read.
        /// </summary>
        int position = -1;

        public ListReader(DataReaderField[] fields, params object[][] rows)
        {
            this.fields = fields;
            this.rows = rows;
        }

        /// <summary>
        /// Reading before the first Read, or after Read has returned false, is outside the array
        /// bounds and throws.
        /// </summary>
        public object this[int index] => rows[position][index];
        public int FieldCount => fields.Length;
        /// <summary>
        /// Increments first, so the first call moves to row 0 and returns false once every row has
        /// been read.
        /// </summary>
        public bool Read() => ++position < rows.Length;
        public string GetFieldName(int index) => fields[index].Name;
        public DataType GetFieldType(int index) => fields[index].Type;
        /// <summary>
        /// Gives -1 when no field has that name.
        /// </summary>
        public int GetFieldIndex(string name) => Array.FindIndex(fields, f => f.Name == name);
        public bool HasField(string name) => fields.Any(f => f.Name == name);
        public void Dispose() { }

        /// <summary>
        /// Columns Name (text) and Age (integer); the n-th name gets age n.
        /// </summary>
        public static ListReader People(params string[] names)
        {
            var fields = new[] { new DataReaderField("Name", DataType.Text), new DataReaderField("Age", DataType.Integer) };
            // The age is the name's zero-based index as a long, so People("Ann", "Bob") gives Ann
            // 0 and Bob 1.
            return new ListReader(fields, names.Select((n, i) => new object[] { n, (long)i }).ToArray());
        }
    }
}
