/*
 * Lists the value kinds a data field can be typed as, plus Unknown.
 */
using System;

namespace MobileClient.Data
{
	public enum DataType
	{
		Text,
		Integer,
		Real,
		DateTime,
		Bool,
		Blob,
		Unknown
	}
}
