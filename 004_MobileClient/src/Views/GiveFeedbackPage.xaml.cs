/*
 * A feedback form. The view model from the XAML binding context gets the app ID and the chosen
 * ticket type. The page shows a loading popup when sending starts and reacts to MessagingCenter
 * messages, and it is subscribed only between OnAppearing and OnDisappearing. A completion message
 * closes the popup and, on success, the modal page, then thanks the user.
 */
using MobileClient.Messages;
using MobileClient.ViewModels;
using PAClientShared;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GiveFeedbackPage : ContentPage
    {
        private GiveFeedbackViewModel m_model;
        private string m_appID;

        private static IPALog m_log;
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                {
                    m_log = Logging.GetClassLogger("");
                }

                return m_log;
            }
        }


        public GiveFeedbackPage(string appID)
        {
            m_appID = appID;
            InitializeComponent();
            // The XAML must supply a GiveFeedbackViewModel as the binding context, or this cast
            // throws.
            m_model = (GiveFeedbackViewModel)BindingContext;
            m_model.AppID = m_appID;
            FeedbackType.CheckedChanged += FeedbackType_CheckedChanged;
        }

        /// <summary>
        /// The int argument is the checked option's value, stored as the ticket type. Focus then
        /// moves to the comment box.
        /// </summary>
        private void FeedbackType_CheckedChanged(object sender, int e)
        {
            m_model.SelectedTicketType = e;
            Comment.Focus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString(), FieldValidationError);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.OperationComplete.ToString(), OnSendFeedbackComplete);
            
            Comment.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString());
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.OperationComplete.ToString());
        }

        private void FieldValidationError(VVMessages obj)
        {
            DependencyService.Get<IMessage>().LongAlertError(obj.String1);
            Comment.Focus();
        }

        /// <summary>
        /// Only shows the loading popup, and returns without one when CanSendTicket(false) fails.
        /// Nothing here sends the ticket. OnSendFeedbackComplete closes the popup.
        /// </summary>
        public void OnBeforeSendFeedback(object sender, EventArgs args)
        {
            if (!m_model.CanSendTicket(false))
            {
                return;
            }

            var popup = new LoadingPopupPage();
            Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(this.Navigation, popup);
        }

        /// <summary>
        /// The work is posted to the main thread and pops the top popup first. A message with a
        /// null DTO is treated as a success.
        /// </summary>
        public void OnSendFeedbackComplete(VVMessages obj)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try {

                    if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                    {
                        Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
                    }

                    // A ticket the service refused keeps the page open with its comment.
                    if (obj.DTO != null && !obj.DTO.Result)
                    {
                        DependencyService.Get<IMessage>().LongAlertError(obj.DTO.MessageText);
                        return;
                    }

                    if (Navigation.ModalStack.Count > 0)
                    {
                        Navigation.PopModalAsync();
                    }

                    DependencyService.Get<IMessage>().LongAlert("Thank You for your Feedback");

                }catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            });
        }
    }
}
