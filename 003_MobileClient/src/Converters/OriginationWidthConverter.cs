using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileClient.Converters
{
    /// <summary>
    /// Of a message row's two columns, the one holding the bubble takes the room left over and the
    /// other fits its content. The parameter names the column: true for the first, which holds
    /// received messages, false for the second, which holds sent ones.
    /// </summary>
    public class OriginationWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool originated = value is bool b && b;
            bool firstColumn = System.Convert.ToBoolean(parameter, culture);
            return originated != firstColumn ? GridLength.Star : GridLength.Auto;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
