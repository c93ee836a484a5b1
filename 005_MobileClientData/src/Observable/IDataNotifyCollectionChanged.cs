/*
 * Contract for objects that raise CollectionChanged with data-specific event arguments.
 */
using System;

namespace MobileClient.Data.Observable
{
	public interface IDataNotifyCollectionChanged
	{
		event EventHandler<DataNotifyCollectionChangedEventArgs> CollectionChanged;
	}
}
