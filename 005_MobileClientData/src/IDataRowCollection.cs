/*
 * Observable list of data rows that reports its added, deleted and modified rows and can mark a
 * row's changes as applied.
 */
using MobileClient.Data.Observable;
using System.Collections.Generic;

namespace MobileClient.Data
{
	public interface IDataRowCollection : IList<DataRow>, IDataNotifyCollectionChanged
	{
		DataRow[] GetAddedRows();
		DataRow[] GetDeletedRows();
		DataRow[] GetModifiedRows();
		void SetChangesApplied(DataRow dataRow);
	}
}
