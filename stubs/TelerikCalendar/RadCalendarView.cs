// Stand-in for Telerik's RadCalendarView (not served): it keeps the display date and mode, the
// selected dates and the events, and raises its events when they change. Dates are milliseconds
// since 1970 (UTC), as Java gives them. Nothing is drawn: the phone reads EventsInView and calls
// PickDate and Page.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using Com.Telerik.Widget.Calendar.Decorations;
using Com.Telerik.Widget.Calendar.Events;

namespace Com.Telerik.Widget.Calendar
{
    public enum CalendarDisplayMode
    {
        Day,
        Week,
        Month,
        Year
    }

    public enum CalendarSelectionMode
    {
        /// <summary>
        /// Only single selection exists here. Telerik's enum also has None, Multiple and Range.
        /// </summary>
        Single
    }

    public class RadCalendarView : View
    {
        long displayDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        CalendarDisplayMode displayMode = CalendarDisplayMode.Month;
        IList<Java.Lang.Long> selectedDates = new List<Java.Lang.Long>();

        public RadCalendarView(Context context)
            : base(context)
        {
        }

        public RadCalendarView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        public event EventHandler DisplayDateChanged;
        public event EventHandler DisplayModeChanged;
        public event EventHandler SelectedDatesChanged;

        /// <summary>
        /// The colours, sizes and typefaces are only stored here. Telerik's calendar paints its
        /// cells with them.
        /// </summary>
        public CalendarAdapter Adapter { get; } = new CalendarAdapter();
        public EventAdapter EventAdapter { get; } = new EventAdapter();
        /// <summary>
        /// Only stored. No cell is decorated here, whereas Telerik's calendar draws its selected
        /// cells through this decorator.
        /// </summary>
        public CircularCellDecorator CellDecorator { get; set; }
        public CalendarSelectionMode SelectionMode { get; set; }
        /// <summary>
        /// Only stored. Paging here happens through Page alone, whereas Telerik's calendar turns
        /// pages by swiping sideways when this is set.
        /// </summary>
        public bool HorizontalScroll { get; set; }
        public bool ShowTitle { get; set; } = true;
        public bool ShowGridLines { get; set; } = true;
        public bool SuspendDisplayModeChange { get; set; }

        public long DisplayDate
        {
            get { return displayDate; }
            set
            {
                if (displayDate == value)
                    return;
                displayDate = value;
                DisplayDateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public CalendarDisplayMode DisplayMode
        {
            get { return displayMode; }
            set
            {
                if (displayMode == value)
                    return;
                displayMode = value;
                DisplayModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public IList<Java.Lang.Long> SelectedDates
        {
            get { return selectedDates; }
            set
            {
                selectedDates = value ?? new List<Java.Lang.Long>();
                SelectedDatesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The first day shown and the day after the last, in local time.
        /// </summary>
        public (DateTime Start, DateTime End) DisplayedRange()
        {
            var date = DateTimeOffset.FromUnixTimeMilliseconds(displayDate).LocalDateTime.Date;
            switch (displayMode)
            {
                case CalendarDisplayMode.Day:
                    return (date, date.AddDays(1));
                case CalendarDisplayMode.Week:
                    var first = date;
                    while (first.DayOfWeek != System.Globalization.DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek)
                        first = first.AddDays(-1);
                    return (first, first.AddDays(7));
                case CalendarDisplayMode.Year:
                    return (new DateTime(date.Year, 1, 1), new DateTime(date.Year + 1, 1, 1));
                default:
                    var month = new DateTime(date.Year, date.Month, 1);
                    return (month, month.AddMonths(1));
            }
        }

        /// <summary>
        /// The events of the event adapter that overlap the displayed range.
        /// </summary>
        public IList<Event> EventsInView()
        {
            var range = DisplayedRange();
            long start = new DateTimeOffset(range.Start).ToUnixTimeMilliseconds();
            long end = new DateTimeOffset(range.End).ToUnixTimeMilliseconds();
            return (EventAdapter.Events ?? new List<Event>()).Where(e => e.StartDate < end && (e.EndDate > start || e.StartDate >= start)).ToList();
        }

        /// <summary>
        /// A tap on a day: it becomes the only selected date (local midnight).
        /// </summary>
        public void PickDate(DateTime date)
        {
            SelectedDates = new List<Java.Lang.Long> { new Java.Lang.Long(new DateTimeOffset(date.Date).ToUnixTimeMilliseconds()) };
        }

        /// <summary>
        /// A swipe: moves the display date by the given number of days, weeks, months or years,
        /// as the display mode shows.
        /// </summary>
        public void Page(int amount)
        {
            var date = DateTimeOffset.FromUnixTimeMilliseconds(displayDate).LocalDateTime;
            switch (displayMode)
            {
                case CalendarDisplayMode.Day:
                    date = date.AddDays(amount);
                    break;
                case CalendarDisplayMode.Week:
                    date = date.AddDays(7 * amount);
                    break;
                case CalendarDisplayMode.Year:
                    date = date.AddYears(amount);
                    break;
                default:
                    date = date.AddMonths(amount);
                    break;
            }
            DisplayDate = new DateTimeOffset(date).ToUnixTimeMilliseconds();
        }
    }

    public class CalendarAdapter : Java.Lang.Object
    {
        public int DateTextPosition { get; set; }
        public float DateTextSize { get; set; }
        public int DayNameTextPosition { get; set; }
        public float DayNameTextSize { get; set; }
        public int SelectedCellBackgroundColor { get; set; }
        public int SelectedCellTextColor { get; set; }
        public int TodayCellBorderColor { get; set; }
        public int TodayCellSelectedTextColor { get; set; }
        public Android.Graphics.Typeface DateTypeFace { get; set; }
        public Android.Graphics.Typeface SelectedCellTypeFace { get; set; }
        public Android.Graphics.Typeface TodayTypeFace { get; set; }
        public (int Enabled, int Disabled) DateCellBackgroundColor { get; private set; }
        public (int Enabled, int Disabled) DateTextColor { get; private set; }

        public void SetDateCellBackgroundColor(int enabled, int disabled)
        {
            DateCellBackgroundColor = (enabled, disabled);
        }

        public void SetDateTextColor(int enabled, int disabled)
        {
            DateTextColor = (enabled, disabled);
        }
    }

    public class CalendarDayCell : Java.Lang.Object
    {
        public IList<Event> Events { get; set; } = new List<Event>();
        public int Left { get; set; }
        public int Bottom { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}

namespace Com.Telerik.Widget.Calendar.Events
{
    public class Event : Java.Lang.Object
    {
        public Event(string title, long startDate, long endDate)
        {
            Title = title;
            StartDate = startDate;
            EndDate = endDate;
        }

        public string Title { get; private set; }
        public long StartDate { get; private set; }
        public long EndDate { get; private set; }
    }

    public class EventAdapter : Java.Lang.Object
    {
        public IList<Event> Events { get; set; }
        public EventRenderer Renderer { get; set; }
    }

    public abstract class EventRenderer : Java.Lang.Object
    {
        protected EventRenderer(Context context)
        {
            Context = context;
        }

        public Context Context { get; private set; }

        /// <summary>
        /// Never called here, since nothing is drawn. Telerik's calendar calls its renderer with
        /// each day cell as it draws that cell.
        /// </summary>
        public abstract void RenderEvents(Android.Graphics.Canvas canvas, CalendarDayCell cell);
    }
}

namespace Com.Telerik.Widget.Calendar.Decorations
{
    public class CircularCellDecorator : Java.Lang.Object
    {
        public CircularCellDecorator(RadCalendarView owner)
        {
            Owner = owner;
        }

        public RadCalendarView Owner { get; private set; }
        public int Color { get; set; }
        public float Scale { get; set; }
        public bool Stroked { get; set; }
    }
}
