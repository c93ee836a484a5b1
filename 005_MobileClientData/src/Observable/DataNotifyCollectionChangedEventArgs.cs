/*
 * Carries one change of an ObservableList: what kind of change it was, the items involved and
 * their position.
 */
using System;

namespace MobileClient.Data.Observable
{
	/// <summary>
	/// Describes one change of a list; Index is -1 for Reset.
	/// </summary>
	public class DataNotifyCollectionChangedEventArgs : EventArgs
	{
		public DataNotifyCollectionChangedAction Action { get; private set; }

		public object NewItem { get; private set; }

		public object OldItem { get; private set; }

		public int Index { get; private set; }

		public DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction action)
			: this(action, null, null, -1)
		{
		}

		/// <summary>
		/// Used for additions; OldItem stays null.
		/// </summary>
		public DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction action, object newItem, int index)
			: this(action, null, newItem, index)
		{
		}

		/// <summary>
		/// Replacements pass both the old and the new item.
		/// </summary>
		public DataNotifyCollectionChangedEventArgs(DataNotifyCollectionChangedAction action, object oldItem, object newItem, int index)
		{
			Action = action;
			OldItem = oldItem;
			NewItem = newItem;
			Index = index;
		}
	}
}
