/*
 * A binding converter that returns true when the value, converted to double in the binding's
 * culture, is above zero. Null gives false, and converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MobileClient.Converters
{
    public class GreaterThanZeroConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && System.Convert.ToDouble(value, culture) > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
