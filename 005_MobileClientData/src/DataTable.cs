/*
 * Holds a named in-memory table of rows and columns that can be filled from an IDataReader. The
 * constructors create an observable row collection and a column collection bound to this table,
 * then call Load with schema loading on if a reader is given. Load reads the reader row by row: it
 * copies each row's values into a new DataRow, adds it to RowsInternal with the requested state,
 * optionally adds it to a group collection, and passes it to a callback. Columns must match the
 * reader's field count before rows are read, because NewRow rejects value arrays of any other
 * length.
 */
using System;
using System.Runtime.CompilerServices;

using MobileClient.Data.Observable;

namespace MobileClient.Data
{
    public class DataTable
    {
        /// <summary>
        /// Format pattern where {0} is replaced by a number, giving names such as "Table1".
        /// </summary>
        private const string defaultTableName = "Table{0}";

        private const string defaultColumnName = "Column{0}";

        private string tableName;

        /// <summary>
        /// Rows returns this same object through the public interface, so both properties always
        /// reflect the same rows.
        /// </summary>
        protected internal IDataRowCollectionInternal RowsInternal { get; protected set; }

        public IDataRowCollection Rows
        {
            get
            {
                return RowsInternal;
            }
        }

        /// <summary>
        /// Replaced on every Load, and set to null when no group generator is passed, so a later
        /// load without a generator drops earlier groups.
        /// </summary>
        public ObservableDataGroupCollection Groups { get; protected set; }

        public DataColumnCollection Columns { get; private set; }

        public string TableName
        {
            get
            {
                return tableName;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentException("Table name cannot be empty.", "value");

                tableName = value;
            }
        }

        public IExtendedInfoStore ExtendedInfoStore { get; set; }

        public DataTable()
            : this(null, null)
        {
        }

        public DataTable(string tableName)
            : this(tableName, null)
        {
        }

        public DataTable(IDataReader dataReader)
            : this(null, dataReader)
        {
        }

        public DataTable(string tableName, IDataReader dataReader)
        {
            // A null or empty name falls back to the default instead of throwing, unlike the
            // TableName setter.
            if (string.IsNullOrEmpty(tableName))
                tableName = GetDefaultTableName();

            // Both collections exist before Load runs, so LoadSchema and NewRow can use Columns.
            RowsInternal = new ObservableDataRowCollection(this);
            Columns = new DataColumnCollection(this);

            this.tableName = tableName;

            if (dataReader != null)
                Load(dataReader, true);
        }

        public DataRow NewRow()
        {
            // One slot per column, every slot starting as null.
            return new DataRow(new object[Columns.Count], this);
        }

        public DataRow NewRow(object[] values)
        {
            if (values == null)
                throw new ArgumentNullException("values");
            // For example, a 3-column table given 4 values throws here.
            if (values.Length != Columns.Count)
                throw new ArgumentException("Invalid value count.", "values");

            return new DataRow(values, this);
        }

        public DataRow NewRow(IDataReader dataReader)
        {
            if (dataReader == null)
                throw new ArgumentNullException("dataReader");

            // Values are copied by ordinal, so with loadSchema false on a table with no columns, a
            // reader with 2 fields fails in NewRow(values).
            var fieldCount = dataReader.FieldCount;
            var values = new object[fieldCount];
            for (int i = 0; i < fieldCount; i++)
                values[i] = dataReader[i];

            return NewRow(values);
        }

        public void Load(IDataReader dataReader, bool loadSchema)
        {
            Load(dataReader, loadSchema, DataRowState.Unchanged);
        }

        public void Load(IDataReader dataReader, bool loadSchema, DataRowState rowState)
        {
            Load(dataReader, loadSchema, rowState, null);
        }

        public void Load(IDataReader dataReader, bool loadSchema, Action<DataRow> rowCallback)
        {
            Load(dataReader, loadSchema, DataRowState.Unchanged, rowCallback);
        }

        public void Load(IDataReader dataReader, bool loadSchema, DataRowState rowState, Action<DataRow> rowCallback)
        {
            Load(dataReader, loadSchema, rowState, null, rowCallback);
        }

        public void Load(IDataReader dataReader, bool loadSchema, IDataGroupGenerator groupGenerator, Action<DataRow> rowCallback)
        {
            Load(dataReader, loadSchema, DataRowState.Unchanged, groupGenerator, rowCallback);
        }

        public void Load(IDataReader dataReader, bool loadSchema, DataRowState rowState, IDataGroupGenerator groupGenerator, Action<DataRow> rowCallback)
        {
            // A null reader returns without error and leaves Groups unchanged.
            if (dataReader == null)
                return;

            if (loadSchema)
                LoadSchema(dataReader);

            // Rows loaded here are added to this collection one at a time inside the loop.
            var groups = (groupGenerator != null) ? new ObservableDataGroupCollection(Rows, groupGenerator) : null;
            while (dataReader.Read())
            {
                var row = NewRow(dataReader);

                RowsInternal.Add(row, rowState);

                if (groups != null)
                    groups.AddRow(row);

                if (rowCallback != null)
                    rowCallback(row);
            }

            // Assigned only after the loop, so callbacks still see the previous Groups value.
            Groups = groups;
        }

        public void LoadSchema(IDataReader dataReader)
        {
            if (dataReader == null)
                return;

            var fieldCount = dataReader.FieldCount;
            for (int i = 0; i < fieldCount; i++)
            {
                // Columns are appended in reader order, so column i lines up with value i in
                // NewRow.
                var column = new DataColumn(dataReader.GetFieldName(i), dataReader.GetFieldType(i));

                Columns.Add(column);
            }
        }

        public override string ToString()
        {
            return tableName;
        }

        internal string GetDefaultTableName()
        {
            // Always returns "Table1", so every unnamed table gets the same name.
            return string.Format(defaultTableName, 1);
        }

        internal string GetDefaultColumnName()
        {
            // Returns the first free name; with Column1 and Column2 taken, it returns "Column3".
            for (int i = 1; ; i++)
            {
                var name = string.Format(defaultColumnName, i);

                if (!Columns.Contains(name))
                    return name;
            }
        }

        internal void ValidateColumnName(string columnName)
        {
            // Duplicate detection relies entirely on Columns.Contains.
            if (Columns.Contains(columnName))
                throw new InvalidOperationException(string.Format("The column {0} already exists in this table.", columnName));
        }
    }
}
