using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileClient.Converters
{
    /// <summary>
    /// Stored times are UTC. Today's show as the local time, yesterday's as "Yesterday", older ones
    /// as the local date; no time gives null.
    /// </summary>
    public class DateTimeDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime dateTime))
                return null;

            var local = dateTime.ToLocalTime();
            if (local.Date == DateTime.Today)
                return local.ToString("t", culture);
            if (local.Date == DateTime.Today.AddDays(-1))
                return "Yesterday";
            return local.ToString("d", culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
