/*
 * Edits notification settings bound to MyNotificationsViewModel. While the page is shown it
 * listens for field validation messages, shows each one as an alert and moves focus to the field
 * it names. Save closes the modal only when the view model accepts the fields.
 */
using Backload.XFGloss;
using MobileClient.Controls.CCV4;
using MobileClient.Messages;
using MobileClient.ViewModels;
using PAClientShared;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyNotifications : ContentPage
    {
        MyNotificationsViewModel m_model = null;
        private static IPALog m_log;
        private static IPALog log { get { if (m_log == null) { m_log = PAClientShared.Logging.GetClassLogger(""); } return m_log; } }
        public MyNotifications()
        {
            InitializeComponent();
            // The view model is the BindingContext that InitializeComponent sets up, so this cast
            // must come after that call.
            m_model = (MyNotificationsViewModel)BindingContext;
        }
        private void FieldValidationError(VVMessages obj)
        {
            DependencyService.Get<IMessage>().LongAlertError(obj.String1);
            // String2 names the offending field; any key other than these two only shows the
            // alert.
            switch (obj.String2)
            {
                case "MOBILEKEYWORD": mobilekeyword.Focus(); break;
                case "COMPUTERKEYWORD": computerkeyword.Focus(); break;
            }
        }

        protected override void OnAppearing()
        {
            log.InfoFormat("{0}-{1}", this.GetType().Name, new StackFrame().GetMethod().Name);
            base.OnAppearing();
            // Subscription happens about 250 ms after appearing, on a pool thread, so validation
            // messages sent before then are not shown.
            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(250); // Let things load, then subscribe and check permissions...
                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString(), FieldValidationError);
                log.InfoFormat("{0} OnAppearing Task has subscribed to messages", this.GetType().Name);
            });
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString());
            }
            catch (Exception e) { EH.StdLogException(log, e); }
        }

        public void OnSave(object sender, EventArgs args)
        {
            // When validation fails the page stays open.
            if (!m_model.ValidateFields()) { return; }

            // Off the work thread, close the screen
            Task.Factory.StartNew(() =>
            {
                // PopModalAsync is queued on the UI thread and not awaited, so OnSave returns
                // before the page closes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopModalAsync();
                });
            });
        }
    }
}
