/*
 * Keeps the rows of one DataTable in an observable list and tracks each row's change state. Add
 * and Insert accept only detached rows whose ParentTable is this table, store them and set the
 * requested state. Rows added as Deleted go into a private deleted list instead of the visible
 * list. Removing a row that is not Added marks it Deleted and keeps it in that list, so
 * GetDeletedRows reports it until SetChangesApplied drops it. Value operations are passed to
 * visible and deleted rows alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileClient.Data.Observable
{
	public class ObservableDataRowCollection : ObservableList<DataRow>, IDataRowCollection, IDataRowCollectionInternal
	{
		internal DataTable ParentTable { get; private set; }

		public ObservableDataRowCollection(DataTable parentTable)
		{
			if (parentTable == null)
				throw new ArgumentNullException("parentTable");

			this.ParentTable = parentTable;
		}

		/// <summary>
		/// Deleted rows are kept out of the visible list until SetChangesApplied drops them; an
		/// Added row that is removed never lands here.
		/// </summary>
		private List<DataRow> deletedItems = new List<DataRow>();

		/// <summary>
		/// Shared by every add path: the row must be non-null, still Detached and created for this
		/// collection's table, so an attached row cannot be added again.
		/// </summary>
		private void VerifyCanAddItem(DataRow item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (item.State != DataRowState.Detached)
				throw new ArgumentException("This row is already attached to a table.", "item");

			if (item.ParentTable != ParentTable)
				throw new ArgumentException("This row belongs to another table.", "item");
		}

		private void ItemAdded(DataRow item, DataRowState rowState)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			item.State = rowState;
		}

		/// <summary>
		/// An Added row is dropped without being recorded. Any other row is marked Deleted and
		/// remembered for GetDeletedRows.
		/// </summary>
		private void ItemRemoved(DataRow item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (item.State != DataRowState.Added)
			{
				deletedItems.Add(item); // remember removed items to accept changes later.
				item.State = DataRowState.Deleted;
			}
		}

		public void Add(DataRow item, DataRowState rowState)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			VerifyCanAddItem(item);

			// Unchanged, Added and Modified rows become visible, while a Deleted row is only
			// recorded for GetDeletedRows. Any other state, Detached included, matches no case, so
			// nothing is stored and the row stays Detached.
			switch (rowState)
			{
				case DataRowState.Unchanged:
				case DataRowState.Added:
				case DataRowState.Modified:
					base.Add(item);
					ItemAdded(item, rowState);
					break;

				case DataRowState.Deleted:
					deletedItems.Add(item);
					ItemAdded(item, rowState);
					break;
			}
		}

		public void Insert(int index, DataRow item, DataRowState rowState)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			VerifyCanAddItem(item);

			// Same state handling as Add. For Deleted the index is ignored because the row never
			// enters the visible list.
			switch (rowState)
			{
				case DataRowState.Unchanged:
				case DataRowState.Added:
				case DataRowState.Modified:
					base.Insert(index, item);
					ItemAdded(item, rowState);
					break;

				case DataRowState.Deleted:
					deletedItems.Add(item);
					ItemAdded(item, rowState);
					break;
			}
		}

		public override DataRow this[int index]
		{
			get
			{
				return base[index];
			}
			set
			{
				if (value == null)
					throw new ArgumentNullException("value");

				// The new row is checked before the list is touched, so a rejected row leaves the
				// slot unchanged.
				VerifyCanAddItem(value);

				var oldRow = base[index];

				base[index] = value;

				// The displaced row gets the same bookkeeping as Remove, and the new row is marked
				// Added.
				ItemRemoved(oldRow);
				ItemAdded(value, DataRowState.Added);
			}
		}

		public override void Add(DataRow item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			// Plain list adds count as new rows.
			Add(item, DataRowState.Added);
		}

		public override void Insert(int index, DataRow item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			Insert(index, item, DataRowState.Added);
		}

		public override bool Remove(DataRow item)
		{
			if (item == null)
				return false;

			// Bookkeeping runs only if the row was in the visible list, so a row held only in the
			// deleted list returns false.
			if (base.Remove(item))
			{
				ItemRemoved(item);
				return true;
			}

			return false;
		}

		public override void RemoveAt(int index)
		{
			// The row is fetched first because it can no longer be read by index after removal.
			var item = this[index];
			base.RemoveAt(index);
			ItemRemoved(item);
		}

		public override void Clear()
		{
			// States are updated while the rows can still be enumerated, before the base list is
			// emptied.
			foreach (var item in this)
				ItemRemoved(item);

			base.Clear();
		}

		public DataRow[] GetAddedRows()
		{
			// Computed from the current row states on each call, so the result is a fresh array.
			return this.Where(item => item.State == DataRowState.Added).ToArray();
		}

		public DataRow[] GetDeletedRows()
		{
			// Returns a copy, so callers can call SetChangesApplied while iterating the result.
			return this.deletedItems.ToArray();
		}

		public DataRow[] GetModifiedRows()
		{
			return this.Where(item => item.State == DataRowState.Modified).ToArray();
		}

		public void SetChangesApplied(DataRow dataRow)
		{
			if (dataRow == null)
				throw new ArgumentNullException("dataRow");

			if (dataRow.ParentTable != ParentTable)
				throw new ArgumentException("This row belongs to another table.", "dataRow");

			// Only Deleted rows sit in the deleted list. The row then becomes Unchanged, which
			// does not put it back in the visible list.
			if (dataRow.State == DataRowState.Deleted)
				deletedItems.Remove(dataRow);

			dataRow.State = DataRowState.Unchanged;
			dataRow.DropOldValues();
		}

		public void AddValue(object value)
		{
			// Deleted rows are included so every tracked row keeps the same set of values as the
			// visible ones.
			foreach (var item in this.Concat(this.deletedItems))
				item.AddValue(value);
		}

		public void RemoveValue(int index)
		{
			foreach (var item in this.Concat(this.deletedItems))
				item.RemoveValue(index);
		}

		public void ClearValues()
		{
			foreach (var item in this.Concat(this.deletedItems))
				item.ClearValues();
		}

		public void OnValuesChanged()
		{
			foreach (var item in this.Concat(this.deletedItems))
				item.OnValuesChanged();
		}
	}
}
