using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MobileClient.Data
{
    /// <summary>
    /// Represents a collection of columns.
    /// </summary>
    public class DataColumnCollection : ICollection<DataColumn>
    {
        internal DataTable ParentTable { get; private set; }

        List<DataColumn> columns = new List<DataColumn>();

        /// <summary>
        /// Gets the specified DataColumn from the collection.
        /// </summary>
        public DataColumn this[string columnName]
        {
            get
            {
                // Names match ignoring case with ordinal rules, so "Name" and "NAME" find the same
                // column.
                for (int i = 0; i < columns.Count; i++)
                {
                    if (string.Equals(columns[i].ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
                    {
                        return columns[i];
                    }
                }

                // A missing column throws instead of returning null.
                throw new Exception(string.Format("The column {0} is not part of this DataTable.", columnName));
            }
        }

        /// <summary>
        /// Gets the specified DataColumn from the collection.
        /// </summary>
        public DataColumn this[int index]
        {
            get
            {
                return columns[index];
            }
        }


        internal DataColumnCollection(DataTable parentTable)
        {
            if (parentTable == null)
            {
                throw new ArgumentNullException("parentTable");
            }

            ParentTable = parentTable;
        }

        /// <summary>
        /// Gets the index of the specified DataColumn.
        /// </summary>
        public int GetColumnIndex(DataColumn column)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                // Compared by reference, not by name.
                if (columns[i] == column)
                {
                    return i;
                }
            }

            throw new Exception("The column is not part of this DataTable.");
        }

        /// <summary>
        /// Gets the index of the DataColumn with the specified name.
        /// </summary>
        public int GetColumnIndex(string columnName)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                if (string.Equals(columns[i].ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            throw new Exception(string.Format("The column {0} is not part of this DataTable.", columnName));
        }

        /// <summary>
        /// Adds a DataColumn object to the DataColumnCollection.
        /// </summary>
        public void Add(DataColumn item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // A column may belong to only one table; remove it from its old table first.
            if (item.ParentTable != null)
            {
                throw new InvalidOperationException("This column was already added to a table.");
            }

            var columnName = item.ColumnName;
            if (string.IsNullOrEmpty(columnName))
            {
                // An empty or null name is replaced by a name the table generates before
                // validation.
                columnName = ParentTable.GetDefaultColumnName();
            }

            // The name is validated before any state changes, so a rejected name leaves the column
            // and the table untouched.
            ParentTable.ValidateColumnName(columnName);

            // The parent is set before the column is stored, so the column is attached whenever it
            // is visible in the list.
            item.ParentTable = ParentTable;
            item.ColumnName = columnName;

            columns.Add(item);

            // Because we cannot guarantee stable order of the values in the row, we define 
            // the "column order" of the parent table as the "value order" in all rows.

            ParentTable.RowsInternal.AddValue(null);
        }

        /// <summary>
        /// Clears the collection.
        /// </summary>
        public void Clear()
        {
            // Columns are detached first so they can be added to another table after clearing.
            foreach (var column in columns)
            {
                column.ParentTable = null;
            }

            columns.Clear();
            // Row values are cleared together with the columns so positions stay aligned.
            ParentTable.RowsInternal.ClearValues();
        }

        /// <summary>
        /// Determines whether the collection contains the DataColumn object.
        /// </summary>
        public bool Contains(DataColumn item)
        {
            return columns.Contains(item);
        }

        /// <summary>
        /// Determines whether the collection contains the DataColumn object
        /// which has the specified column name.
        /// </summary>
        public bool Contains(string columnName)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                if (string.Equals(columns[i].ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Copies the collection to an array.
        /// </summary>
        public void CopyTo(DataColumn[] array, int arrayIndex)
        {
            columns.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Gets the number of elements in the collection.
        /// </summary>
        public int Count
        {
            get
            {
                return columns.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the collection is read-only. This is always false.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Removes the first specified DataColumn from the collection.
        /// </summary>
        public bool Remove(DataColumn item)
        {
            // Matching is by reference, not by name.
            var index = columns.IndexOf(item);

            if (index < 0)
            {
                return false;
            }

            columns.RemoveAt(index);
            item.ParentTable = null;
            // The row value is removed at the same position as the column, keeping later columns
            // aligned with their values.
            ParentTable.RowsInternal.RemoveValue(index);

            return true;
        }

        /// <summary>
        /// Returns an IEnumerator thet can be used to iterate through the collection.
        /// </summary>
        public IEnumerator<DataColumn> GetEnumerator()
        {
            return columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return columns.GetEnumerator();
        }
    }
}
