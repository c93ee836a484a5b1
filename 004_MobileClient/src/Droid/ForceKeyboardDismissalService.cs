/*
 * Lets shared code close the on-screen keyboard on Android. The assembly attribute registers the
 * class with the Xamarin.Forms DependencyService, and DismissKeyboard asks the input method
 * manager to hide the keyboard for the front activity's window.
 */
using Android.Content;
using Android.Views.InputMethods;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(MobileClient.Droid.ForceKeyboardDismissalService))]

namespace MobileClient.Droid
{
    /// <summary>
    /// Hides the soft keyboard of the activity in front.
    /// </summary>
    public class ForceKeyboardDismissalService : IForceKeyboardDismissalService
    {
        public void DismissKeyboard()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // The decor view's token stands for the whole window, so the keyboard closes whichever
            // field in it has focus.
            inputMethodManager.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }
    }
}
