/*
 * Disposable record reader contract: Read steps through records, and fields are read by index or
 * looked up by name.
 */
using System;

namespace MobileClient.Data
{
	public interface IDataReader : IDisposable
	{
		Object this[int index] { get; }
		int FieldCount { get; }
		bool Read();
		String GetFieldName(int index);
		DataType GetFieldType(int index);
		int GetFieldIndex(String name);
		bool HasField(String name);
	}
}
