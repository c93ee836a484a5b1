// Stand-in for Resco's WeekCalendar and MonthCalendar2 (not served): each keeps its date and asks
// its data source for the appointments it shows. Nothing is drawn: the phone reads
// AppointmentsInView and calls TapAppointment or TapDate.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Resco.Controls.Calendar
{
    public interface IAppointmentDataSource
    {
        IEnumerable GetAppointments(DateTime start, DateTime end);
        void GetAppointmentDuration(object appointment, out DateTime start, out DateTime end);
        AppointmentDrawingAttributes GetAppointmentDrawingAttributes(object appointment, out string title);
    }

    public class AppointmentDrawingAttributes
    {
    }

    public class Appointment
    {
        public object Item { get; internal set; }
        public string Title { get; internal set; }
        public DateTime Start { get; internal set; }
        public DateTime End { get; internal set; }
    }

    public abstract class AppointmentCalendar : View
    {
        DateTime date = DateTime.Today;

        protected AppointmentCalendar(Context context)
            : base(context)
        {
        }

        public event EventHandler DateChanged;

        public IAppointmentDataSource DataSource { get; set; }

        public DateTime Date
        {
            get { return date; }
            set
            {
                if (date == value)
                    return;
                date = value;
                DateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The first day shown and the day after the last.
        /// </summary>
        public abstract (DateTime Start, DateTime End) DisplayedRange();

        /// <summary>
        /// The data source's appointments for the displayed range, with their titles and times.
        /// </summary>
        public IList<Appointment> AppointmentsInView()
        {
            var list = new List<Appointment>();
            var range = DisplayedRange();
            var items = DataSource?.GetAppointments(range.Start, range.End);
            if (items == null)
                return list;
            foreach (var item in items)
            {
                DataSource.GetAppointmentDrawingAttributes(item, out string title);
                DataSource.GetAppointmentDuration(item, out DateTime start, out DateTime end);
                list.Add(new Appointment { Item = item, Title = title, Start = start, End = end });
            }
            return list;
        }
    }

    public class WeekCalendar : AppointmentCalendar
    {
        object selectedItem;

        public WeekCalendar(Context context)
            : base(context)
        {
        }

        public event EventHandler SelectionChanged;

        public bool IsDayCalendar { get; set; }

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem == value)
                    return;
                selectedItem = value;
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One day from Date, or seven when it is a week calendar.
        /// </summary>
        public override (DateTime Start, DateTime End) DisplayedRange()
        {
            return (Date.Date, Date.Date.AddDays(IsDayCalendar ? 1 : 7));
        }

        /// <summary>
        /// A tap on the index'th appointment of AppointmentsInView: it becomes the selected item.
        /// </summary>
        public void TapAppointment(int index)
        {
            SelectedItem = AppointmentsInView()[index].Item;
        }
    }

    public class MonthCalendar2 : AppointmentCalendar
    {
        public MonthCalendar2(Context context)
            : base(context)
        {
        }

        public event EventHandler<DateSelectedEventArgs> DateSelected;

        /// <summary>
        /// The month of Date.
        /// </summary>
        public override (DateTime Start, DateTime End) DisplayedRange()
        {
            var month = new DateTime(Date.Year, Date.Month, 1);
            return (month, month.AddMonths(1));
        }

        /// <summary>
        /// A tap on a day of the month.
        /// </summary>
        public void TapDate(DateTime date)
        {
            DateSelected?.Invoke(this, new DateSelectedEventArgs(date.Date));
        }

        public class DateSelectedEventArgs : EventArgs
        {
            public DateSelectedEventArgs(DateTime date)
            {
                Date = date;
            }

            public DateTime Date { get; private set; }
        }
    }
}
