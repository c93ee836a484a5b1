using System;
using System.Collections.Generic;
using System.Linq;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Displays;
using MobileClient.Data;
using MobileClient.Providers;

namespace MobileClient.Core.Controllers
{
	public enum SchedulerViewType
	{
		Day,
		Week,
		Month,
		Year
	}

	/// <summary>
	/// The dated rows of a table by day, week or month. The view's settings: "table", "title",
	/// "start" and "end" columns (datetime), "filters", "canAdd", "detail" (the view a row
	/// opens in).
	/// </summary>
	public class SchedulerController : Controller
	{
		SchedulerViewType currentSchedulerView = SchedulerViewType.Month;
		DateTime currentDate = DateTime.Today;
		Filter filter;
		readonly string startColumn;
		readonly string endColumn;

		public SchedulerController(ApplicationManager appManager, MobileView view)
			: base(appManager, view)
		{
			TableName = view.Get<string>("table");
			startColumn = view.Get("start", "start");
			endColumn = view.Get<string>("end");
			Filters = view.Get("filters", new List<Filter>());
			filter = Filters.FirstOrDefault();
			RowSelectedCommand = new Command<DataRow>(row => ShowDetail(row, false));
			AddRowCommand = new Command(AddRow, () => CanAdd);
		}

		public string TableName { get; private set; }

		public SchedulerViewType CurrentSchedulerView
		{
			get { return currentSchedulerView; }
			set { SetProperty(ref currentSchedulerView, value); }
		}

		/// <summary>The date the scheduler shows (within its day, week or month).</summary>
		public DateTime CurrentDate
		{
			get { return currentDate; }
			set { SetProperty(ref currentDate, value); }
		}

		public IList<Filter> Filters { get; private set; }

		public Filter Filter
		{
			get { return filter; }
			set { SetProperty(ref filter, value); }
		}

		public bool CanAdd
		{
			get { return View.Get("canAdd", false) && View.Get<string>("detail") != null; }
		}

		/// <summary>Opens a new row, starting at the next full hour of CurrentDate.</summary>
		public Command AddRowCommand { get; private set; }

		/// <summary>Opens the row (a CalendarEvent's row) in the detail view.</summary>
		public Command RowSelectedCommand { get; private set; }

		/// <summary>
		/// The day, the week (Monday to Sunday), the month or the year that holds date.
		/// </summary>
		public static DateRange GetDateSpan(DateTime date, SchedulerViewType viewType)
		{
			date = date.Date;
			switch (viewType)
			{
				case SchedulerViewType.Day:
					return GetDay(date);
				case SchedulerViewType.Week:
					var monday = date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
					return new DateRange(monday, monday.AddDays(7));
				case SchedulerViewType.Month:
					var first = new DateTime(date.Year, date.Month, 1);
					return new DateRange(first, first.AddMonths(1));
				default:
					return new DateRange(new DateTime(date.Year, 1, 1), new DateTime(date.Year + 1, 1, 1));
			}
		}

		public static DateRange GetDay(DateTime date)
		{
			return new DateRange(date.Date, date.Date.AddDays(1));
		}

		/// <summary>
		/// The rows, with the current filter, that start before end and start or last at or
		/// after start, by their start.
		/// </summary>
		public List<CalendarEvent> GetDatesWithTimeSliceSql(DateTime start, DateTime end)
		{
			var where = string.Format("{0} < $end AND ({0} >= $start{1})", LocalDataProvider.Quote(startColumn),
				endColumn == null ? "" : " OR " + LocalDataProvider.Quote(endColumn) + " > $start");
			if (Filter != null && Filter.Where != null)
				where += " AND (" + Filter.Where + ")";
			var table = AppManager.Data.LoadTable(TableName, where, LocalDataProvider.Quote(startColumn), new Dictionary<string, object> { ["$start"] = start, ["$end"] = end });
			var title = View.Get<string>("title");
			return table.Rows.Select(row => new CalendarEvent
			{
				Title = title == null ? null : Convert.ToString(row[title]),
				Start = (DateTime)row[startColumn],
				End = (DateTime?)(endColumn == null ? null : row[endColumn]) ?? (DateTime)row[startColumn],
				row = row,
			}).ToList();
		}

		void AddRow()
		{
			var row = DetailController.NewRow(AppManager, TableName);
			var start = CurrentDate.Date.AddHours(DateTime.Now.Hour + 1);
			row[startColumn] = start;
			if (endColumn != null)
				row[endColumn] = start.AddHours(1);
			ShowDetail(row, true);
		}

		void ShowDetail(DataRow row, bool isNew)
		{
			var detail = View.Get<string>("detail");
			if (detail != null)
				ActionHandler.ShowController(new DetailController(AppManager, AppManager.Configuration.GetView(detail), row, isNew));
		}
	}
}
