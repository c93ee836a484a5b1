/*
 * Extends the row collection with state-aware adds and inserts, plus value operations on the
 * collection's rows.
 */
namespace MobileClient.Data
{
	public interface IDataRowCollectionInternal : IDataRowCollection
	{
		void Add(DataRow item, DataRowState rowState);
		void Insert(int index, DataRow item, DataRowState rowState);
		void AddValue(object value);
		void RemoveValue(int index);
		void ClearValues();
		void OnValuesChanged();
	}
}
