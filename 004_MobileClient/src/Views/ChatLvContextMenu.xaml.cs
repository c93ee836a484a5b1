/*
 * Shows a popup with one button per supplied command. The constructor builds the buttons. Tapping
 * a button dismisses the popup before its action runs, and OnClose dismisses it without running
 * anything.
 */
using MobileClient.Controls.CCV4;
using PAClientShared;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace MobileClient.Views
{
    public partial class ChatLvContextMenu : Rg.Plugins.Popup.Pages.PopupPage
	{
        private static IPALog m_log;
        private static IPALog log { get { if (m_log == null) { m_log = PAClientShared.Logging.GetClassLogger(""); } return m_log; } }

        public ChatLvContextMenu(List<MenuCommandActions> menuItems)
		{
            try
			{
                InitializeComponent();

                // Any exception from building the page or its buttons is logged and swallowed, so
                // the popup can still be shown with fewer or no buttons.
                SetupContextMenu(menuItems);
            }
            catch (Exception e) { EH.StdLogException(log, e); }
		}

        /// <summary>
        /// One button per command, in the given order; a tap closes the popup, then runs the command.
        /// </summary>
        private void SetupContextMenu(List<MenuCommandActions> menuItems)
        {
            foreach (var item in menuItems)
            {
                var button = new Button { Text = item.MenuCommandCaption };
                button.Clicked += async (sender, e) =>
                {
                    // Disabling first stops a second tap during the pop animation from popping
                    // again and running the command twice.
                    button.IsEnabled = false;
                    await Navigation.PopPopupAsync(true);
                    item.MenuCommandAction?.Invoke();
                };
                MenuItemsLayout.Children.Add(button);
            }
        }

        private async void OnClose(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync(true); // Make entire page disappear (closing only the Popup PopupPage)
        }
    }
}
