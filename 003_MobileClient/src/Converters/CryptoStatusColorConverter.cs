using System;
using System.Globalization;
using MobileClient.Data.Models;
using Xamarin.Forms;

namespace MobileClient.Converters
{
    /// <summary>
    /// Signed messages are Good, messages that could not be read are Alert, and the rest (sealed
    /// without a shared key, or still pending) are Warn. The colours come from the app's theme.
    /// </summary>
    public class CryptoStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is CryptoStatus cryptoStatus))
                return Color.Default;

            switch (cryptoStatus)
            {
                case CryptoStatus.EncryptedAndSigned:
                    return Application.Current.GetResource<Color>("Good");
                case CryptoStatus.NotForMyKey:
                case CryptoStatus.NotDecrypted:
                    return Application.Current.GetResource<Color>("Alert");
                default:
                    return Application.Current.GetResource<Color>("Warn");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
