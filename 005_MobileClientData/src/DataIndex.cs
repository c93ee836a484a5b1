using System;
using System.Collections.Generic;

namespace MobileClient.Data
{
    /// <summary>
    /// This class represents a data index.
    /// </summary>
    public class DataIndex
    {
        /// <summary>
        /// The name of this index.
        /// </summary>
        public string IndexName { get; private set; }

        /// <summary>
        /// The table this index belongs to.
        /// </summary>
        public DataTable Table { get; private set; }

        /// <summary>
        /// The columns this index is based on.
        /// </summary>
        public IList<DataIndexColumn> Columns { get; private set; }

        /// <summary>
        /// Creates a new data index.
        /// </summary>
        /// <param name="indexName">The name of this index.</param>
        /// <param name="table">The table this index belongs to.</param>
        public DataIndex(string indexName, DataTable table)
        {
            // Name and owning table are fixed at construction; only the column list can change
            // afterwards.
            if (indexName == null)
            {
                throw new ArgumentNullException("indexName");
            }

            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            IndexName = indexName;
            Table     = table;

            // The column list starts empty and its order is the order of the index key.
            Columns   = new List<DataIndexColumn>();
        }
    }
}
