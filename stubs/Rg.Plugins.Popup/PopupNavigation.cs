// Stand-in for Rg.Plugins.Popup's PopupNavigation (not served): the popup stack. The phone stand-in shows
// the top popup over the page, sends it its commands and pops it on back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> _stack = new List<PopupPage>();

        /// <summary>
        /// The popups shown, the top one last.
        /// </summary>
        public static IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (_stack)
                {
                    return _stack.ToArray();
                }
            }
        }

        /// <summary>
        /// The popup appears before this returns, as its OnAppearing is awaited by some callers.
        /// </summary>
        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            lock (_stack)
            {
                _stack.Add(page);
            }

            // Parented under the app's page so that its resources and styles reach the popup.
            page.Parent = Application.Current?.MainPage;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (_stack)
            {
                page = _stack.LastOrDefault();
                if (page == null)
                {
                    return Task.FromException(new InvalidOperationException("No popup is shown."));
                }

                _stack.RemoveAt(_stack.Count - 1);
            }

            page.SendDisappearing();
            return Task.CompletedTask;
        }

        public static async Task PopAllAsync(bool animate = true)
        {
            while (PopupStack.Count > 0)
            {
                await PopAsync(animate);
            }
        }
    }
}
