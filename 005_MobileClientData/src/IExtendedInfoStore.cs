/*
 * Get and set contract for extra values keyed by a row and a string id.
 */
using System;

namespace MobileClient.Data
{
	public interface IExtendedInfoStore
	{
		Object GetExtendedInfo(DataRow row, String id);
		void SetExtendedInfo(DataRow row, String id, Object value);
	}
}
