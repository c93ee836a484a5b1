using System.Collections.Generic;

namespace MobileClient.Data.Observable
{
	/// <summary>
	/// A group of Count consecutive rows of a table, starting at row Offset.
	/// </summary>
	public class ObservableDataGroup : Group
	{
		private IList<DataRow> rows;

		public ObservableDataGroup(string name, int offset, int count, IList<DataRow> rows)
			: base(name, offset, count)
		{
			this.rows = rows;
		}

		public DataRow this[int index]
		{
			get { return rows[Offset + index]; }
		}
	}
}
