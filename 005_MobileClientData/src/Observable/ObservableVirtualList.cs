/*
 * Presents a read-only list whose items are produced on demand by GetItem and cached per index
 * through weak references, so unused items can be collected and rebuilt later. Count is held
 * separately and changes only through AddItems, RemoveItems and Reset, each of which raises
 * CollectionChanged. ReplaceItem swaps a cached entry and reports the change. The mutating members
 * of IList and IList<T> throw NotSupportedException, and IndexOf finds only items still in the
 * cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MobileClient.Data.Observable
{
	public abstract class ObservableVirtualList<T> : IList<T>, IList, IDataNotifyCollectionChanged
	{
		protected abstract T GetItem(int index);

		/// <summary>
		/// Maps an index to a weakly held item; a missing or collected entry means the next read
		/// calls GetItem again.
		/// </summary>
		private Dictionary<int, WeakReference> itemCache = new Dictionary<int, WeakReference>();

		public ObservableVirtualList()
		{
			Count = 0;
		}

		/// <summary>
		/// The count is taken as given, with no range check.
		/// </summary>
		public ObservableVirtualList(int count)
		{
			this.Count = count;
		}

		protected void OnCollectionChanged(DataNotifyCollectionChangedEventArgs e)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}

		public int Count
		{
			get;
			private set;
		}

		/// <summary>
		/// A single added item is fetched at the old Count before Count grows, so GetItem must
		/// already supply it. For example, with Count 5, index 5 is read, Count becomes 6 and an
		/// Add event for index 5 is raised. Any other value, including zero or a negative, only
		/// adjusts Count and raises Reset.
		/// </summary>
		public void AddItems(int itemCount)
		{
			if (itemCount == 1)
			{
				var index = Count;
				var item = this[index];
				Count += itemCount;
				OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Add, item, index));
			}
			else
			{
				Count += itemCount;
				Reset();
			}
		}

		public void RemoveItems(int itemCount)
		{
			// Removal is a negative add, so even one removed item raises Reset rather than a
			// targeted event; Count 5 becomes 4.
			AddItems(-itemCount);
		}

		public void AddItem()
		{
			AddItems(1);
		}

		public void RemoveItem()
		{
			RemoveItems(1);
		}

		public void ReplaceItem(T oldItem, T newItem, int startingIndex)
		{
			if (oldItem == null)
				throw new ArgumentNullException("oldItem");

			if (newItem == null)
				throw new ArgumentNullException("newItem");

			// Caching the new item makes later reads at this index return it without calling
			// GetItem, as long as it stays alive.
			itemCache[startingIndex] = new WeakReference(newItem);

			OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Replace, oldItem, newItem, startingIndex));
		}

		public void Reset()
		{
			// Dropping every cached item forces all indexes to be rebuilt through GetItem after a
			// reset.
			itemCache.Clear();
			OnCollectionChanged(new DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction.Reset));
		}

		public void Reset(int itemCount)
		{
			this.Count = itemCount;
			Reset();
		}

		public T this[int index]
		{
			get
			{
				WeakReference reference;

				// A live cached item is returned as is; a missing or collected one falls through
				// to GetItem.
				if (itemCache.TryGetValue(index, out reference))
				{
					var target = reference.Target;

					if (target != null)
						return (T)target;
				}

				var value = GetItem(index);
				itemCache[index] = new WeakReference(value);

				// Each fresh fetch also sweeps out entries whose items were collected, so dead
				// references do not pile up.
				foreach (var invalidIndex in (from pair in itemCache where !pair.Value.IsAlive select pair.Key).ToArray())
					itemCache.Remove(invalidIndex);

				return value;
			}

			set
			{
				// Setting by index is unsupported; ReplaceItem updates the cache instead.
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Scans only the cached entries, so an item never read or already collected returns -1
		/// even if the list holds it. When several entries match, any one of their indexes may be
		/// returned.
		/// </summary>
		public int IndexOfCachedItem(T item)
		{
			foreach (var pair in itemCache)
			{
				if (Equals(pair.Value.Target, item))
					return pair.Key;
			}

			return -1;
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Goes through the indexer, so enumerating fetches and caches every item.
			for (int i = 0; i < Count; i++)
				yield return this[i];
		}

		int IList<T>.IndexOf(T item)
		{
			return IndexOfCachedItem(item);
		}

		void IList<T>.Insert(int index, T item)
		{
			throw new NotSupportedException();
		}

		void IList<T>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		void ICollection<T>.Add(T item)
		{
			throw new NotSupportedException();
		}

		void ICollection<T>.Clear()
		{
			throw new NotSupportedException();
		}

		bool ICollection<T>.Contains(T item)
		{
			throw new NotSupportedException();
		}

		void ICollection<T>.CopyTo(T[] array, int arrayIndex)
		{
			// There is no bounds check, so the target array must have room for Count items from
			// arrayIndex.
			for (int i = 0; i < Count; i++)
				array[arrayIndex + i] = this[i];
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return true; }
		}

		bool ICollection<T>.Remove(T item)
		{
			throw new NotSupportedException();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		
		int IList.Add(object value)
		{
			throw new NotSupportedException();
		}

		void IList.Clear()
		{
			throw new NotSupportedException();
		}

		bool IList.Contains(object value)
		{
			throw new NotSupportedException();
		}

		int IList.IndexOf(object value)
		{
			return IndexOfCachedItem((T)value);
		}

		void IList.Insert(int index, object value)
		{
			throw new NotSupportedException();
		}

		bool IList.IsFixedSize
		{
			get { return true; }
		}

		bool IList.IsReadOnly
		{
			get { return true; }
		}

		void IList.Remove(object value)
		{
			throw new NotSupportedException();
		}

		void IList.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}

		object IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				// Forwards to the typed setter, which always throws.
				this[index] = (T)value;
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			throw new NotSupportedException();
		}

		bool ICollection.IsSynchronized
		{
			get { return false; }
		}

		private object syncObject = new object();

		object ICollection.SyncRoot
		{
			get { return syncObject; }
		}

		public event System.EventHandler<DataNotifyCollectionChangedEventArgs> CollectionChanged;
	}
}
