namespace MobileClient.Data
{
	/// <summary>
	/// A named, typed column; its position in the table's column collection is the position of its
	/// value in every row.
	/// </summary>
	public class DataColumn
	{
		public string ColumnName { get; internal set; }

		public DataType DataType { get; private set; }

		public DataTable ParentTable { get; internal set; }

		public DataColumn(string columnName, DataType dataType)
		{
			ColumnName = columnName;
			DataType = dataType;
		}
	}
}
