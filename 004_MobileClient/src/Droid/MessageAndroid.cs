/*
 * Shows the pages' messages as long Android toasts; the assembly attribute registers the class
 * with the Xamarin.Forms DependencyService under IMessage.
 */
using Android.App;
using Android.Widget;

[assembly: Xamarin.Forms.Dependency(typeof(MobileClient.Droid.MessageAndroid))]

namespace MobileClient.Droid
{
    /// <summary>
    /// The pages' messages, shown as toasts.
    /// </summary>
    public class MessageAndroid : IMessage
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        /// <summary>
        /// Error messages get the same long toast as any other message.
        /// </summary>
        public void LongAlertError(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }
    }
}
