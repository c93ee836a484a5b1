/*
 * Lists notifications through NotificationHubViewModel and keeps the list current. While the page
 * is shown it reloads whenever the shared NotificationHubGlobal instance raises
 * NotificationsChanged. It also reloads after the show-dismissed switch is saved to settings.
 * Selecting an entry dismisses it, navigates to its message and closes the modal.
 */
using System;
using System.Diagnostics;
using MobileClient.ViewModels;
using PAClientShared;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationHub : ContentPage
    {
        private static IPALog m_log;
        private static IPALog log { get { if (m_log == null) { m_log = PAClientShared.Logging.GetClassLogger(""); } return m_log; } }

        public NotificationHub()
        {
            InitializeComponent();
        }

        private void LoadNewNotifications(object sender, EventArgs e)
        {
            try
            {
                log.Info(new StackFrame().GetMethod().Name);
                // The as cast and null-conditional call make this a no-op when the binding context
                // is not this view model; any exception is logged, not thrown back to the event
                // source.
                NotificationHubViewModel vm = BindingContext as NotificationHubViewModel;
                vm?.LoadNotifications();
            }
            catch (Exception ee) { EH.StdLogException(log, ee); }
        }

        private void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        private void OnShowDismissedNotifsToggled(object sender, EventArgs args)
        {
            try
            {
                log.Info(new StackFrame().GetMethod().Name);
                // The settings flag is written and saved inside the settings mutex; the reload
                // runs after the lock is released, so the lock is held only for the write and
                // save.
                using (new PaMutex(ClientSettings.MOD_SETTINGS_MUTEX, PaConstants.Threading.MUTEX_SHORT_WAIT, true))
                {
                    FendaDorConfig.Settings.ShowDismissedNotifications = ShowDismissedNotifs.IsToggled;
                    FendaDorConfig.Settings.Save(); // Save to file
                }
                // Get data
                NotificationHubViewModel vm = BindingContext as NotificationHubViewModel;
                vm?.LoadNotifications();
            }
            catch (Exception e) { EH.StdLogException(log, e); }

        }

        private void OnDismissAll(object sender, EventArgs args)
        {
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                log.Info(new StackFrame().GetMethod().Name);
                NotificationHubViewModel vm = BindingContext as NotificationHubViewModel;
                PaMobileQueryResult selected = e.SelectedItem as PaMobileQueryResult;
                // Order matters here: the entry is dismissed in the view model, then its message
                // is opened, then the hub closes.
                vm?.OnDismissEntry(selected);
                selected?.NagivateToMessage();
                Navigation.PopModalAsync();
            }
            catch (Exception ee) { EH.StdLogException(log, ee); }
        }

        private void OnView(object sender, EventArgs e)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The handler is attached to a global instance while this page is shown.
            NotificationHubGlobal.Instance.NotificationsChanged += LoadNewNotifications;
            // What came since the page listed them, before the handler was attached.
            LoadNewNotifications(this, EventArgs.Empty);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Detaching pairs with the attach in OnAppearing, so each appearance adds exactly one
            // handler and the global instance stops calling into this page while it is hidden.
            NotificationHubGlobal.Instance.NotificationsChanged -= LoadNewNotifications;
        }
    }
}
