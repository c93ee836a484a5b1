/*
 * Runs the code-behind for a modal page that invites a device for the app ID passed to its
 * constructor; the CreateDeviceInviteViewModel from XAML holds the form and performs the send.
 * OnBeforeSend pushes a loading popup only when the view model's CanSendInvite(false) check
 * passes. The view model then reports through MessagingCenter. A FieldValidationError alerts and
 * focuses the named entry. OperationComplete closes the popup and this page and opens
 * PendingInvites for the same app.
 */
using System;
using System.Linq;
using MobileClient.Messages;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateDeviceInvite : ContentPage
    {
        string m_appID;
        CreateDeviceInviteViewModel m_model;

        public CreateDeviceInvite(string appId)
        {
            m_appID = appId;
            InitializeComponent();
            // BindingContext is available only after InitializeComponent, so the view model is
            // read and given AppID afterwards.
            m_model = (CreateDeviceInviteViewModel)BindingContext;
            m_model.AppID = appId;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.teName.Focus();

            // Subscribed only while the page is visible; OnDisappearing removes both keys.
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString(), FieldValidationError);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.OperationComplete.ToString(), OnSendComplete);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString());
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.OperationComplete.ToString());
        }

        public void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }        

        void FieldValidationError(VVMessages obj)
        {
            DependencyService.Get<IMessage>().LongAlertError(obj.String1);

            // String2 selects the entry to focus; unknown keys leave focus unchanged.
            switch (obj.String2)
            {
                case "NAME": this.teName.Focus(); break;
                case "EMAIL": this.Email.Focus(); break;
            }
        }

        public void OnBeforeSend(object sender, EventArgs args)
        {
            MobileClient.ViewModels.CreateDeviceInviteViewModel vm = (MobileClient.ViewModels.CreateDeviceInviteViewModel)BindingContext;
            // When the check fails the method returns before any popup is pushed.
            if (!vm.CanSendInvite(false))
            {
                return;
            }

            LoadingPopupPage loaderPopup = new LoadingPopupPage();

            Navigation.PushPopupAsync(loaderPopup, true);
        }

        public void OnSendComplete(VVMessages obj)
        {
            // The task only posts work to the UI thread, where all the navigation below runs.
            Task.Factory.StartNew(() =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Order matters: the spinner popup goes first, then the top modal, then
                    // PendingInvites is pushed.
                    if (PopupNavigation.PopupStack.Count > 0)
                    {
                        PopupNavigation.PopAsync();
                    }                    

                    if (Navigation.ModalStack.Count > 0)
                    {
                        Navigation.PopModalAsync();
                    }

                    // The app's navigation: this page's is cut off once popped. Only this page is
                    // popped, if the pop above left it, so the page beneath stays.
                    if (Application.Current.MainPage.Navigation.ModalStack.Contains(this))
                    {
                        Application.Current.MainPage.Navigation.PopModalAsync();
                    }
                    // PendingInvites receives the app ID stored by the constructor.
                    Application.Current.MainPage.Navigation.PushModalAsync(new PendingInvites(m_appID));
                });
            });
        }
    }
}
