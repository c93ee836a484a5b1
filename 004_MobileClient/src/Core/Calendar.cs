using System;
using MobileClient.Data;

namespace MobileClient.Core
{
	/// <summary>
	/// A dated row as the calendars show it.
	/// </summary>
	public class CalendarEvent
	{
		public string Title { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }
		public DataRow row { get; set; }
	}

	/// <summary>
	/// A span of time: from StartDate up to, not including, EndDate.
	/// </summary>
	public class DateRange
	{
		public DateRange(DateTime startDate, DateTime endDate)
		{
			StartDate = startDate;
			EndDate = endDate;
		}

		public DateTime StartDate { get; private set; }
		public DateTime EndDate { get; private set; }
	}
}
