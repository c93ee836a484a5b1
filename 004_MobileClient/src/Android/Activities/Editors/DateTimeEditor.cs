/*
 * Builds a date picker, a time picker or both inside a FlowLayout according to the editor type,
 * and converts between their fields and a DateTime. A picker that is not built stays null, and
 * SetValue and GetValue check for null to decide which parts to read or write.
 */
using System;
using System.Globalization;
using Android.Content;
using Android.Views;
using Android.Widget;
using Java.Lang;
using MobileClient.Core.Fields.Editors;
using MobileClient.Data;

namespace MobileClient.Android.Activities.Editors
{
    class DateTimeEditor : AndroidEditor
    {
        private ViewGroup layout;
        private DatePicker datePicker = null;
        private TimePicker timePicker = null;

        public DateTimeEditor(Context context, IDateEditor editor)
            : base(context, editor)
        {
            layout = new FlowLayout(context);

            // https://code.google.com/p/android/issues/detail?id=60950
            if (isBrokenSamsungDevice())
            {
                // The wrapped context only reaches the pickers; the inherited Context property
                // still holds the caller's context because the base constructor already ran.
                context = new ContextThemeWrapper(context, 16973939);
            }

            if (editor.EditorType == DateEditorType.DateTime || editor.EditorType == DateEditorType.Date)
            {
                datePicker = new DatePicker(context);
                datePicker.CalendarViewShown = false;
                layout.AddView(datePicker);
            }
            if (editor.EditorType == DateEditorType.DateTime || editor.EditorType == DateEditorType.Time)
            {
                // A pattern containing "H" means a 24-hour clock, so "HH:mm" gives true and "h:mm
                // tt" gives false.
                bool use24HourFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");

                timePicker = new TimePicker(context);
                timePicker.SetIs24HourView(new Java.Lang.Boolean(use24HourFormat));
                layout.AddView(timePicker);
            }

            View = layout;
        }

        public override void SetValue(object value)
        {
            // A null value leaves the pickers showing whatever they currently show.
            if (value == null)
                return;

            DateTime dateTime = DataConverter.ToDateTime(value);

            if (datePicker != null)
            {
                // The picker month is zero-based, so March (3) is passed as 2, and GetValue adds
                // the 1 back.
                datePicker.UpdateDate(dateTime.Year, dateTime.Month - 1, dateTime.Day);
            }
            if (timePicker != null)
            {
                timePicker.CurrentHour = new Integer(dateTime.Hour);
                timePicker.CurrentMinute = new Integer(dateTime.Minute);
            }
        }

        public override object GetValue()
        {
            DateTime time;
            if (datePicker != null)
            {
                time = new DateTime(datePicker.Year, datePicker.Month + 1, datePicker.DayOfMonth);
            }
            else
            {
                // With no date picker, the picked time is applied to today's date.
                time = DateTime.Now.Date;
            }

            if (timePicker != null)
            {
                // Seconds are always zero, and with no time picker the result is midnight of the
                // chosen date.
                time = time.Add(new TimeSpan(timePicker.CurrentHour.IntValue(), timePicker.CurrentMinute.IntValue(), 0));
            }

            return time;
        }

        #region Samsung Settings Fix

        private static bool isBrokenSamsungDevice()
        {
            return (string.Equals(global::Android.OS.Build.Manufacturer, "samsung")
                    && isBetweenAndroidVersions((int)global::Android.OS.BuildVersionCodes.Lollipop,
                    (int)global::Android.OS.BuildVersionCodes.LollipopMr1));
        }

        /// <summary>
        /// Both bounds are inclusive, so with Lollipop and LollipopMr1 this matches API levels 21
        /// and 22.
        /// </summary>
        private static bool isBetweenAndroidVersions(int min, int max)
        {
            return (int)global::Android.OS.Build.VERSION.SdkInt >= min
                && (int)global::Android.OS.Build.VERSION.SdkInt <= max;
        }

        #endregion
    }
}
