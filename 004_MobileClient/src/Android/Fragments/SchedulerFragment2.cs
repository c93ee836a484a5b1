/*
 * Shows a month calendar marked with event dots above a list of the events on the selected day,
 * with both views filled from the SchedulerController. OnCreateViewOverride styles the calendar
 * and wires its display-date, display-mode and selection events, then loads both views once.
 * ReloadDisplayEvents fills the calendar's event markers for the span around
 * Controller.CurrentDate, and ReloadSelectedEvents fills the list for the first selected date. The
 * overlay menu buttons add a row, jump to today, switch the display mode, or apply a filter and
 * reload both views. SchedulerEventRenderer draws up to three centered dots under each day cell
 * that has events.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Telerik.Widget.Calendar;
using Com.Telerik.Widget.Calendar.Decorations;
using Com.Telerik.Widget.Calendar.Events;
using MobileClient.Android.Activities;
using MobileClient.Android.Adapters;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Android.Managers;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using MobileClient.Core.Controllers.Abstract;
using MobileClient.Core.Resources;
using Java.Util;

namespace MobileClient.Android.Fragments
{
	public class SchedulerFragment2 : MControllerFragment<SchedulerController>
	{
		RadCalendarView calendarView;
		ListView listView;

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}

		public override global::Android.Views.View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Set before any reload because ReloadDisplayEvents reads CurrentSchedulerView to
			// choose the date span; it matches the Month display mode set below.
			Controller.CurrentSchedulerView = SchedulerViewType.Month;
			var root = inflater.Inflate(Resource.Layout.scheduler2, container, false);
			calendarView = root.FindViewById<RadCalendarView>(Resource.Id.calendar);
			listView = root.FindViewById<ListView>(Resource.Id.listEvents);
			calendarView.HorizontalScroll = true;
			calendarView.ShowTitle = false;
			calendarView.ShowGridLines = false;
			calendarView.SelectionMode = CalendarSelectionMode.Single;
			calendarView.DisplayMode = CalendarDisplayMode.Month;

			calendarView.Adapter.DateTextPosition = (int)GravityFlags.Top;
			calendarView.Adapter.DayNameTextPosition = (int)GravityFlags.Top;
			// Multiplying by ScaledDensity makes 16 and 20 act like sp units that follow the
			// user's font scale.
			calendarView.Adapter.DayNameTextSize = 16 * Activity.Resources.DisplayMetrics.ScaledDensity;

			// Selected and today cells get no background or border of their own, so only the
			// circular decorator marks the selected day.
			calendarView.Adapter.SelectedCellBackgroundColor = (int)Color.Transparent;
			calendarView.Adapter.TodayCellBorderColor = (int)Color.Transparent;

			calendarView.Adapter.DateTextSize = 20 * Activity.Resources.DisplayMetrics.ScaledDensity;

			calendarView.Adapter.SetDateCellBackgroundColor((int)Color.White, (int)Color.White);

			calendarView.Adapter.SetDateTextColor((int)Color.Black, (int)Color.LightGray);
			calendarView.Adapter.SelectedCellTextColor = (int)Color.White;
			calendarView.Adapter.TodayCellSelectedTextColor = (int)Color.White;

			calendarView.Adapter.DateTypeFace = Typeface.Create("sans-serif-light", TypefaceStyle.Normal);
			calendarView.Adapter.TodayTypeFace = Typeface.Create("sans-serif-light", TypefaceStyle.Bold);
			calendarView.Adapter.SelectedCellTypeFace = Typeface.Create("sans-serif-light", TypefaceStyle.Normal);

			calendarView.EventAdapter.Renderer = new SchedulerEventRenderer(Activity);

			CircularCellDecorator decorator = new CircularCellDecorator(calendarView);
			decorator.Color = (int)Resources.GetColor(Resource.Color.fw_color_op2);
			decorator.Scale = 1f;
			decorator.Stroked = false;
			calendarView.CellDecorator = decorator;

			// Preselects today; SelectedDates holds epoch milliseconds as Java Longs.
			calendarView.SelectedDates = new Java.Lang.Long[] { new Java.Lang.Long(DateTime.Now.ToDate().Time) }.ToList();

			calendarView.DisplayDateChanged += (s, e) =>
			{
				// The controller's date is updated before reloading so that GetDateSpan works from
				// the newly displayed date.
				Controller.CurrentDate = (new Date(calendarView.DisplayDate)).ToDateTime();
				ReloadDisplayEvents();
			};

			calendarView.SuspendDisplayModeChange = true;
			// Maps the calendar mode to the scheduler view type; Day mode, set by the Today
			// button, matches no branch, so CurrentSchedulerView keeps its previous value.
			calendarView.DisplayModeChanged += (s, e) =>
			{
				if (calendarView.DisplayMode == CalendarDisplayMode.Week)
				{
					Controller.CurrentSchedulerView = SchedulerViewType.Week;
				}
				if (calendarView.DisplayMode == CalendarDisplayMode.Month)
				{
					Controller.CurrentSchedulerView = SchedulerViewType.Month;
				}
				if (calendarView.DisplayMode == CalendarDisplayMode.Year)
				{
					Controller.CurrentSchedulerView = SchedulerViewType.Year;
				}
				ReloadDisplayEvents();
			};

			calendarView.SelectedDatesChanged += (s, e) => { ReloadSelectedEvents(); };

			// The adapter is the SchedulerListAdapter set in ReloadSelectedEvents, and its indexer
			// maps the tapped position to an item whose row goes to the controller.
			listView.ItemClick += (s, e) =>
			{
				var item = (listView.Adapter as SchedulerListAdapter)[e.Position];
				Controller.RowSelectedCommand.ExecuteIfPossible(item.row);
			};

			// The first load runs after all handlers are attached, so later date or mode changes
			// reload through them.
			ReloadDisplayEvents();
			ReloadSelectedEvents();

			return root;
		}

		void ReloadDisplayEvents()
		{
			// In Year view the events are not reloaded, and the calendar keeps whatever events it
			// already had.
			if (Controller.CurrentSchedulerView == SchedulerViewType.Year)
				return;
			try
			{
				var range = SchedulerController.GetDateSpan(Controller.CurrentDate, Controller.CurrentSchedulerView);
				var dates = Controller.GetDatesWithTimeSliceSql(range.StartDate, range.EndDate);

				// Each row becomes a calendar Event whose start and end are epoch milliseconds.
				calendarView.EventAdapter.Events = dates.Select(item => new global::Com.Telerik.Widget.Calendar.Events.Event(item.Title, item.Start.ToDate().Time, item.End.ToDate().Time)).ToList();
			}
			catch (Exception ex)
			{
				// Errors go to the error service instead of escaping from the calendar event
				// handlers that call this method.
				Controller.AppManager.ErrorService.HandleException(ex, true);
			}
		}

		void ReloadSelectedEvents()
		{
			// With no selected date the list is emptied by removing its adapter.
			if (calendarView.SelectedDates.Count == 0)
			{
				listView.Adapter = null;
				return;
			}
			try
			{
				// Only the first selected date is used, matching Single selection mode; it is
				// converted to local time before the day range is computed.
				var range = SchedulerController.GetDay(new Date(calendarView.SelectedDates.First().LongValue()).ToDateTime().ToLocalTime());
				var dates = Controller.GetDatesWithTimeSliceSql(range.StartDate, range.EndDate);
				listView.Adapter = new SchedulerListAdapter(Controller, dates.ToArray(), Activity);
			}
			catch (Exception ex)
			{
				Controller.AppManager.ErrorService.HandleException(ex, true);
			}
		}

		public override void OnCreateOverlayButtons(LayoutInflater inflater, ViewGroup container)
		{
			// The Add button is created only when the controller allows adding rows.
			if (Controller.CanAdd)
			{
				var btnView = inflater.Inflate(Resource.Layout.overlay_menuitem, container, false);
				var imgIcon = btnView.FindViewById<ImageView>(Resource.Id.imageView);
				var textView = btnView.FindViewById<TextView>(Resource.Id.title);
				imgIcon.SetImageDrawable(new IconDrawable2(Activity, "\uE772"));
				textView.Text = CoreResources.addnew;
				btnView.SetBackgroundResource(Resource.Color.overlay_button_drawable1);
				btnView.Click += (s, e) =>
				{
					Controller.AddRowCommand.Execute();
					(Activity as MainActivity).HideOverlayMenu();
				};
				container.AddView(btnView);
			}
			var todayView = inflater.Inflate(Resource.Layout.overlay_menuitem, container, false);
			var todayimgIcon = todayView.FindViewById<ImageView>(Resource.Id.imageView);
			var todaytextView = todayView.FindViewById<TextView>(Resource.Id.title);
			todayimgIcon.SetImageDrawable(new IconDrawable2(Activity, "\uE691"));
			todaytextView.Text = CoreResources.today;
			todayView.SetBackgroundResource(Resource.Color.overlay_button_drawable2);
			todayView.Click += (s, e) =>
			{
				// The mode changes before the date, and because Day mode matches no branch of the
				// DisplayModeChanged handler, the view type stays as it was.
				calendarView.DisplayMode = CalendarDisplayMode.Day;
				calendarView.DisplayDate = DateTime.Now.ToDate().Time;
				(Activity as MainActivity).HideOverlayMenu();
			};
			container.AddView(todayView);

			var monthView = inflater.Inflate(Resource.Layout.overlay_menuitem, container, false);
			var monthimgIcon = monthView.FindViewById<ImageView>(Resource.Id.imageView);
			var monthtextView = monthView.FindViewById<TextView>(Resource.Id.title);
			monthimgIcon.SetImageDrawable(new IconDrawable2(Activity, "\uE692"));
			monthtextView.Text = CoreResources.month;
			monthView.SetBackgroundResource(Resource.Color.overlay_button_drawable2);
			monthView.Click += (s, e) =>
			{
				calendarView.DisplayMode = CalendarDisplayMode.Month;
				(Activity as MainActivity).HideOverlayMenu();
			};
			container.AddView(monthView);

			var weekView = inflater.Inflate(Resource.Layout.overlay_menuitem, container, false);
			var weekimgIcon = weekView.FindViewById<ImageView>(Resource.Id.imageView);
			var weektextView = weekView.FindViewById<TextView>(Resource.Id.title);
			weekimgIcon.SetImageDrawable(new IconDrawable2(Activity, "\uE690"));
			weektextView.Text = "Week";
			weekView.SetBackgroundResource(Resource.Color.overlay_button_drawable2);
			weekView.Click += (s, e) => 
			{
				calendarView.DisplayMode = CalendarDisplayMode.Week;
				(Activity as MainActivity).HideOverlayMenu();
			};
			container.AddView(weekView);

			// Adds one button per filter; filter is declared inside the loop body, so each click
			// handler captures its own filter.
			if (Controller.Filters != null && Controller.Filters.Count() > 0)
			{
				for (int i = 0; i < Controller.Filters.Count(); i++)
				{
					var filter = Controller.Filters.ElementAt(i);
					var filterView = inflater.Inflate(Resource.Layout.overlay_menuitem, container, false);
					var filterimgIcon = filterView.FindViewById<ImageView>(Resource.Id.imageView);
					var filtertextView = filterView.FindViewById<TextView>(Resource.Id.title);
					filterimgIcon.SetImageDrawable(new IconDrawable2(Activity, "\uE789"));
					filtertextView.Text = filter.Caption;
					filterView.SetBackgroundResource(Resource.Color.overlay_button_drawable2);
					filterView.Click += (s, e) =>
					{
						// The new filter applies to both the calendar markers and the day list, so
						// both are reloaded.
						Controller.Filter = filter;
						ReloadDisplayEvents();
						ReloadSelectedEvents();
						(Activity as MainActivity).HideOverlayMenu();
					};
					container.AddView(filterView);
				}
			}

			// The base buttons are added after this fragment's own buttons.
			base.OnCreateOverlayButtons(inflater, container);
		}

		/// <summary>
		/// Draws event indicators as filled dots in the fw_color_op2 color, centered horizontally
		/// near the bottom of each day cell.
		/// </summary>
		private class SchedulerEventRenderer : EventRenderer
		{
			private Context context;
			float circleSize;
			float circleMargin;

			public SchedulerEventRenderer(Context context) : base(context)
			{
				if (context == null)
				{
					throw new ArgumentNullException("context");
				}

				this.context = context;
				// Converts a 5 dp dot and a 2 dp gap to pixels with the display density.
				circleSize = context.Resources.DisplayMetrics.Density * 5;
				circleMargin = context.Resources.DisplayMetrics.Density * 2;
			}

			public override void RenderEvents(global::Android.Graphics.Canvas canvas, CalendarDayCell cell)
			{
				if (cell.Events.Count == 0)
				{
					return;
				}

				Paint circlePaint = new Paint();
				circlePaint.AntiAlias = true;
				circlePaint.Color = context.Resources.GetColor(Resource.Color.fw_color_op2);

				// At most three dots are drawn; for example, with density 2 and three events the
				// dots are 10 px with 4 px gaps, 3*10+2*4 = 38 px wide, so in a cell 100 px wide
				// at left 0, xCenter is 31 and the dot centers fall at 36, 50 and 64.
				int eventCount = Math.Min(cell.Events.Count, 3);
				float circlesWidth = eventCount * circleSize + (eventCount - 1) * circleMargin;
				float xCenter = cell.Left + (cell.Width - circlesWidth) / 2;
				// The dot row sits one fifth of the cell height above its bottom edge, and each
				// dot's center is shifted down by half the dot size.
				int yCenter = cell.Bottom - (cell.Height / 5);

				for (int i = 0; i < eventCount; i++)
				{
					canvas.DrawCircle(xCenter + (i * (circleSize + circleMargin)) + circleSize / 2,
						yCenter + circleSize / 2, circleSize / 2, circlePaint);
				}
			}
		}
	}
}
