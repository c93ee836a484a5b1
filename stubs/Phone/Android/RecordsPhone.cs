// Part of the phone stand-in: the records app's start on the Android host (its server address, its files
// folder) and the screen lines and commands for its chart and calendar views.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Views;
using Com.Telerik.Widget.Calendar;
using MobileClient.Core;
using NChart3D_Android;
using Resco.Controls.Calendar;

namespace Phone
{
    public static class RecordsPhone
    {
        [ModuleInitializer]
        internal static void Register()
        {
            // The app keeps its files in the phone's data folder (the Android stand-in's FilesDir).
            AndroidPhone.Starting["MobileClient.Android"] = (phone, server) => ApplicationManager.ServerUrl = server;
            AndroidPhone.Describers.Add(Describe);
            AndroidPhone.Commands["point"] = args => Shown<NChartView>(args, 2).Chart.SelectPoint(Number(args, 0), Number(args, 1));
            AndroidPhone.Commands["date"] = args =>
            {
                var date = DateTime.Parse(args[0], CultureInfo.InvariantCulture);
                switch (Shown<View>(args, 1, view => view is RadCalendarView || view is MonthCalendar2))
                {
                    case RadCalendarView calendar:
                        calendar.PickDate(date);
                        break;
                    case MonthCalendar2 month:
                        month.TapDate(date);
                        break;
                }
            };
            AndroidPhone.Commands["page"] = args => Shown<RadCalendarView>(args, 1).Page(Number(args, 0));
            AndroidPhone.Commands["appointment"] = args => Shown<WeekCalendar>(args, 1).TapAppointment(Number(args, 0));
        }

        private static string Describe(View view)
        {
            switch (view)
            {
                case NChartView chart:
                    return "<chart " + string.Join(" | ", chart.Chart.Describe()) + ">";
                case RadCalendarView calendar:
                    var range = calendar.DisplayedRange();
                    return $"<calendar {calendar.DisplayMode} {range.Start:yyyy-MM-dd}..{range.End.AddDays(-1):yyyy-MM-dd}"
                        + string.Concat(calendar.EventsInView().Select(e => $" \"{e.Title}\" {DateTimeOffset.FromUnixTimeMilliseconds(e.StartDate).LocalDateTime:yyyy-MM-dd HH:mm}")) + ">";
                case AppointmentCalendar appointments:
                    var days = appointments.DisplayedRange();
                    return $"<{appointments.GetType().Name} {days.Start:yyyy-MM-dd}..{days.End.AddDays(-1):yyyy-MM-dd}"
                        + string.Concat(appointments.AppointmentsInView().Select(a => $" \"{a.Title}\" {a.Start:yyyy-MM-dd HH:mm}")) + ">";
                default:
                    return null;
            }
        }

        private static int Number(List<string> args, int index) => int.Parse(args[index], CultureInfo.InvariantCulture);

        /// <summary>
        /// The view of that kind shown as the word after the command's numbers (an id), else the first
        /// one shown.
        /// </summary>
        private static T Shown<T>(List<string> args, int numbers, Func<View, bool> kind = null)
            where T : View
        {
            var views = AndroidPhone.Shown().OfType<T>().Where(view => kind == null || kind(view)).ToList();
            var target = args.Count > numbers ? AndroidPhone.Find(args[numbers]) : null;
            return (target == null ? views.FirstOrDefault() : views.FirstOrDefault(view => view == target))
                ?? throw new ArgumentException("no such view shown");
        }
    }
}
