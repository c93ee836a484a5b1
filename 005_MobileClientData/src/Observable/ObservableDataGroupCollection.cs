using System.Collections;
using System.Collections.Generic;

namespace MobileClient.Data.Observable
{
	/// <summary>
	/// Groups the rows of a table in their order: consecutive rows with the same group name share
	/// one group, so a name that comes back later starts a new group.
	/// </summary>
	public class ObservableDataGroupCollection : IEnumerable<ObservableDataGroup>
	{
		private List<ObservableDataGroup> groups = new List<ObservableDataGroup>();

		private IDataRowCollection rows;

		private IDataGroupGenerator groupGenerator;

		public ObservableDataGroupCollection(IDataRowCollection rows, IDataGroupGenerator groupGenerator)
		{
			this.rows = rows;
			this.groupGenerator = groupGenerator;

			foreach (var row in rows)
				AddRow(row);
		}

		public int Count
		{
			get { return groups.Count; }
		}

		public ObservableDataGroup this[int index]
		{
			get { return groups[index]; }
		}

		/// <summary>
		/// Takes the row that follows the rows already grouped.
		/// </summary>
		public void AddRow(DataRow row)
		{
			var name = groupGenerator.GetGroupName(row);
			var last = groups.Count > 0 ? groups[groups.Count - 1] : null;

			if (last != null && string.Equals(last.Name, name))
				last.Count++;
			else
				groups.Add(new ObservableDataGroup(name, last != null ? last.Offset + last.Count : 0, 1, rows));
		}

		public IEnumerator<ObservableDataGroup> GetEnumerator()
		{
			return groups.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return groups.GetEnumerator();
		}
	}
}
