/*
 * Stores one row of a table as an array of values indexed by column position. The name and column
 * indexers find the position through the parent table's columns. The first write keeps a snapshot
 * of the earlier values, which the Old version reads until the table drops it. Column additions
 * and removals are applied to both arrays so positions stay aligned.
 */
using System.ComponentModel;

namespace MobileClient.Data
{
	/// <summary>
	/// Holds one value per column of its table. The values from before the first change are kept
	/// for RowVersion.Old until the changes are applied.
	/// </summary>
	public class DataRow : INotifyPropertyChanged
	{
		/// <summary>
		/// Has no values and no parent table, so the name and column indexers have no table to
		/// search.
		/// </summary>
		public static readonly DataRow Empty = new DataRow(new object[0], null);

		private object[] values;

		/// <summary>
		/// Null until the first write after the last DropOldValues.
		/// </summary>
		private object[] oldValues;

		public DataTable ParentTable { get; private set; }

		public DataRowState State { get; internal set; }

		public int Count
		{
			get { return values.Length; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		internal DataRow(object[] values, DataTable parentTable)
		{
			this.values = values;
			ParentTable = parentTable;
			// New rows start detached; other code moves them into later states.
			State = DataRowState.Detached;
		}

		public object this[int index]
		{
			get
			{
				return values[index];
			}
			set
			{
				// The snapshot is taken only on the first write, so after several edits Old still
				// gives the earliest values.
				if (oldValues == null)
					oldValues = ArrayHelper.Clone(values);

				values[index] = value;

				// Only an unchanged row becomes modified; a row in any other state keeps its
				// state.
				if (State == DataRowState.Unchanged)
					State = DataRowState.Modified;

				// "Item[]" tells bindings that indexer values changed, without naming which
				// column.
				OnValuesChanged();
			}
		}

		public object this[string columnName]
		{
			get { return this[ParentTable.Columns.GetColumnIndex(columnName)]; }
			set { this[ParentTable.Columns.GetColumnIndex(columnName)] = value; }
		}

		public object this[DataColumn column]
		{
			get { return this[ParentTable.Columns.GetColumnIndex(column)]; }
			set { this[ParentTable.Columns.GetColumnIndex(column)] = value; }
		}

		public object this[string columnName, RowVersion version]
		{
			get
			{
				var index = ParentTable.Columns.GetColumnIndex(columnName);

				// When nothing has changed since the snapshot was dropped, Old gives the current
				// value.
				return (version == RowVersion.Old && oldValues != null) ? oldValues[index] : values[index];
			}
		}

		internal void DropOldValues()
		{
			oldValues = null;
		}

		internal void AddValue(object value)
		{
			// Appended to both arrays, so a new column holds the same value in both versions.
			values = ArrayHelper.Add(values, value);

			if (oldValues != null)
				oldValues = ArrayHelper.Add(oldValues, value);
		}

		internal void RemoveValue(int index)
		{
			values = ArrayHelper.RemoveAt(values, index);

			if (oldValues != null)
				oldValues = ArrayHelper.RemoveAt(oldValues, index);
		}

		internal void ClearValues()
		{
			values = new object[0];
			// The snapshot is dropped as well, since its positions would no longer match.
			oldValues = null;
		}

		internal void OnValuesChanged()
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
		}
	}
}
