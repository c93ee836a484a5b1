/*
 * Shows a list of text entries from TroubleshootingViewModel and refreshes it each time the page
 * appears. A tapped entry is shown in full in an alert. Leaving the page drops its subscription to
 * OperationComplete messages.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

using PAClientShared;

using MobileClient.ViewModels;
using MobileClient.Messages;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Troubleshooting : ContentPage
    {
        static IPALog m_log;
        static IPALog log { get { if (m_log == null) m_log = Logging.GetClassLogger(""); return m_log; } }
        private TroubleshootingViewModel m_model;

        public Troubleshooting()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The view model is read again from BindingContext on every appearance. BindingContext
            // must be a TroubleshootingViewModel here, or the Refresh call throws.
            m_model = BindingContext as TroubleshootingViewModel;
            m_model.Refresh(40000);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing with this page as the key removes its OperationComplete handler, so
            // the hidden page gets no further messages.
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.OperationComplete.ToString());
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string s = e.SelectedItem as string;

            if (s == null)
                return;

            DisplayAlert("log", s, "OK");
        }
    }
}
