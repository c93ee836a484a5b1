/*
 * Contract for deriving a group name string from a data row.
 */
using System;

namespace MobileClient.Data
{
	public interface IDataGroupGenerator
	{
		String GetGroupName(DataRow row);
	}
}
