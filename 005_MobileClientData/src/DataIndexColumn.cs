using System;

namespace MobileClient.Data
{
    /// <summary>
    /// This class represents a data index column.
    /// </summary>
    public class DataIndexColumn
    {
        /// <summary>
        /// The column this index column is based on.
        /// </summary>
        public DataColumn Column { get; private set; }

        /// <summary>
        /// The collation of this index column.
        /// </summary>
        public string Collation { get; set; }

        /// <summary>
        /// The sorting order of this index column.
        /// </summary>
        public SortOrder Order { get; set; }

        /// <summary>
        /// Creates a new data index column.
        /// </summary>
        /// <param name="column">The column this index column is based on.</param>
        public DataIndexColumn(DataColumn column)
            : this(column, null)
        {
        }

        /// <summary>
        /// Creates a new data index column.
        /// </summary>
        /// <param name="column">The column this index column is based on.</param>
        /// <param name="collation">The collation of this index column.</param>
        public DataIndexColumn(DataColumn column, string collation)
            : this(column, collation, SortOrder.None)
        {
        }

        /// <summary>
        /// Creates a new data index column.
        /// </summary>
        /// <param name="column">The column this index column is based on.</param>
        /// <param name="collation">The collation of this index column.</param>
        /// <param name="order">The sorting order of this index column.</param>
        public DataIndexColumn(DataColumn column, string collation, SortOrder order)
        {
            // Collation and order stay mutable after construction, but the column is fixed.
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            Column      = column;
            Collation   = collation;
            // The shorter constructors pass a null collation and SortOrder.None.
            Order       = order;
        }
    }
}
