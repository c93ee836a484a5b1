using System;
using System.Collections.Generic;
using System.Linq;
using MobileClient.Data.Observable;

namespace MobileClient.Android
{
	public static class Extensions
	{
		static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// A local (or unspecified) time as a Java date, which counts milliseconds from 1970 UTC.
		/// </summary>
		public static Java.Util.Date ToDate(this DateTime dateTime)
		{
			return new Java.Util.Date((long)(dateTime.ToUniversalTime() - epoch).TotalMilliseconds);
		}

		/// <summary>
		/// A Java date as a UTC time.
		/// </summary>
		public static DateTime ToDateTime(this Java.Util.Date date)
		{
			return epoch.AddMilliseconds(date.Time);
		}

		/// <summary>
		/// The groups in runs of at most size, in order.
		/// </summary>
		public static IEnumerable<List<ObservableDataGroup>> GetChunks(this ObservableDataGroupCollection groups, int size)
		{
			return groups.Select((group, index) => new { group, index }).GroupBy(x => x.index / size, x => x.group).Select(chunk => chunk.ToList());
		}
	}
}
