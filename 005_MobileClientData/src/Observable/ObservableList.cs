/*
 * Wraps a List<T> and raises CollectionChanged after every change, on the thread that made it. Add
 * and Insert send the new item and its index, and the setter sends both the old and the new item.
 * Removals and Clear send only a Reset, so listeners must read the whole list again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MobileClient.Data.Observable
{
	/// <summary>
	/// A list that reports additions and replacements item by item; removals and clearing are
	/// reported as Reset.
	/// </summary>
	public class ObservableList<T> : IList<T>, IDataNotifyCollectionChanged
	{
		private List<T> items = new List<T>();

		public event EventHandler<DataNotifyCollectionChangedEventArgs> CollectionChanged;

		protected void OnCollectionChanged(DataNotifyCollectionChangedEventArgs e)
		{
			// Handlers run synchronously, after the list has already changed.
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}

		public virtual T this[int index]
		{
			get
			{
				return items[index];
			}
			set
			{
				var oldItem = items[index];
				items[index] = value;
				OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Replace, oldItem, value, index));
			}
		}

		public int Count
		{
			get { return items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public virtual void Add(T item)
		{
			items.Add(item);
			// The index is the item's final position: with three items, an added item is reported
			// at index 3.
			OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Add, item, items.Count - 1));
		}

		public virtual void Insert(int index, T item)
		{
			items.Insert(index, item);
			// Reported as Add at the given index; later items have moved up by one.
			OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Add, item, index));
		}

		public virtual bool Remove(T item)
		{
			// Removing an item that is not present raises nothing and returns false.
			if (!items.Remove(item))
				return false;

			OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Reset));
			return true;
		}

		public virtual void RemoveAt(int index)
		{
			// An invalid index throws before any event is raised.
			items.RemoveAt(index);
			OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Reset));
		}

		public virtual void Clear()
		{
			items.Clear();
			// Reset is raised even when the list was already empty.
			OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Reset));
		}

		public int IndexOf(T item)
		{
			return items.IndexOf(item);
		}

		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<T> GetEnumerator()
		{
			// This is the inner list's enumerator, so changing the list during a foreach throws.
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return items.GetEnumerator();
		}
	}
}
