/*
 * Page for joining a circle with an invite code and auth codes. Joining shows a loading popup, and
 * the result arrives as a MessagingCenter message: the popup closes, the service's text is shown,
 * and the modal page closes on success. Validation messages show an alert and focus the named
 * field. When the width changes after the first layout, the form container is resized; other
 * buttons open a help link, a code scanner or go back.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PAClientShared;
using MobileClient.Messages;
using MobileClient.ViewModels;
using Rg.Plugins.Popup.Pages;
using MobileClient.Model;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JoinCircle : ContentPage
    {
        /// <summary>
        /// -1 means no size has been allocated yet. The constructor copies Width and Height, which
        /// are still -1 before the first layout.
        /// </summary>
        double _width = -1;
        double _height = -1;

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

        public JoinCircle()
        {
            using (MethodLoggerX.Log(""))
            {
                InitializeComponent();

                _width = Width;
                _height = Height;

                PhishingLink.SafeClicked += PhishingLink_Clicked;
            }
        }

        /// <summary>
        /// Opens the fixed help page in the device's browser.
        /// </summary>
        private void PhishingLink_Clicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://help.example:5557/ost/kb/faq.php?id=3"));
        }

        private void OnJoin(Object sender, EventArgs args)
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed only while visible, so results that arrive after the page disappears are
            // not handled here.
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.JoinCircleResult.ToString(), OnJoinCircleResult);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString(), FieldValidationError);
            InviteCode.Focus();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Unsubscribe to all messages
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.JoinCircleResult.ToString());
            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString());
        }

        /// <summary>
        /// String2 names the field to focus: INVITECODE, AUTHCODE or AUTHCODESMS. Any other value
        /// only shows the alert.
        /// </summary>
        private void FieldValidationError(VVMessages obj)
        {
            DependencyService.Get<IMessage>().LongAlertError(obj.String1);
            var what = obj.String2;
            
            if(what == "INVITECODE")
            {
                InviteCode.Focus();
            }
            else if (what == "AUTHCODE")
            {
                AuthCode.Focus();
            }
            else if (what == "AUTHCODESMS")
            {
                AuthCodeSMS.Focus();
            }
        }

        /// <summary>
        /// Example: the first layout at 400x700 records the size and returns, since the old width
        /// was -1. A later rotation to 700x400 changes the width, so the container height is set to
        /// 400. A change of height alone updates the stored size but leaves the container as it
        /// was.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            var originalWidth = _width;

            base.OnSizeAllocated(width, height); //must be called

            if (object.Equals(_width, width) && object.Equals(_height, height))
            {
                return;
            }
            _width = width;
            _height = height;

            if (object.Equals(originalWidth, -1d))
            {
                return;
            }

            if (!object.Equals(width, originalWidth))
            {
                // Orientation changed
                FormContainer.HeightRequest = height;
            }
        }

        /// <summary>
        /// Returns without a popup when the model says joining is not enabled. The popup stays
        /// until OnJoinCircleResult pops it, and nothing in this handler starts the join.
        /// </summary>
        public void OnJoinCircle(object sender, EventArgs args)
        {
            MobileClient.ViewModels.JoinCircleViewModel model = (MobileClient.ViewModels.JoinCircleViewModel)BindingContext;

            if(!model.JoinEnabled)
            {
                return;
            }

            var popup = new LoadingPopupPage();
            Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(this.Navigation, popup);
        }

        private void OnJoinCircleResult(VVMessages obj)
        {
            using (MethodLoggerX.Log(""))
            {
                // A result that arrives when no modal page is open is ignored completely, and any
                // popup is left as it is.
                if (this.Navigation.ModalStack.Count < 1)
                {
                    return;
                }

                if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count > 0)
                {
                    Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
                }


                Device.BeginInvokeOnMainThread(() =>
                {
                    // The message text is shown for both outcomes, but only a success closes this
                    // modal page.
                    DependencyService.Get<IMessage>().LongAlert(obj.DTO.MessageText);

                    if (obj.DTO.Result)
                    {
                        try
                        {
                            this.Navigation.PopModalAsync();
                        }
                        catch (Exception ex)
                        {
                            EH.StdLogException(log, ex);
                        }
                    }
                });
            }
        }

        private void OnBack(object sender, EventArgs args)
        {
            this.Navigation.PopModalAsync();
        }


        /// <summary>
        /// Pushes the scanner as another modal page on top of this one.
        /// </summary>
        private void OnScan(object sender, EventArgs args)
        {
            var scancode = new ScanCode();
            Navigation.PushModalAsync(scancode);
        }
    }
}
