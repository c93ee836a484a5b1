using MobileClient.Platforms;
using Xamarin.Forms;

namespace MobileClient
{
    public static class KeyboardService
    {
        /// <summary>
        /// Does nothing when the phone registers no keyboard helper.
        /// </summary>
        public static void HideKeyboard()
        {
            DependencyService.Get<IKeyboardHelper>()?.HideKeyboard();
        }
    }
}
