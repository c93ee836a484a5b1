/*
 * Popup menu whose buttons send their label as a MenuSelected message through MessagingCenter and
 * then close the popup. The close control dismisses it without sending anything.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using MobileClient.Messages;
using MobileClient.ViewModels;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class threedotMenuPopup : PopupPage
    {
        public threedotMenuPopup()
        {
            InitializeComponent();
        }

        private void OnItemSelect(object sender, EventArgs e)
        {
            var item = sender as Button;
            if (item == null)
                return;

            // Disabling the button first stops a second tap from sending the same choice again
            // while the popup closes.
            item.IsEnabled = false;
            VVMessages m = new VVMessages() { String1 = item.Text };
            MessagingCenter.Send<VVMessages>(m, VVMEvents.MenuSelected.ToString());

            PopupNavigation.PopAsync(true);
        }

        private void OnClose(object sender, EventArgs e)
        {
            PopupNavigation.PopAsync(true);
        }
    }
}
