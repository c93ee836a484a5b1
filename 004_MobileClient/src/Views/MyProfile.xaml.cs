/*
 * Profile editing page over MyProfileViewModel. It opens the device list for the app id it was
 * given and listens for field validation messages while shown. It lets the user replace the
 * thumbnail with a picked or captured photo, and closes only once the view model reports a valid
 * profile.
 */
using MobileClient.Controls.CCV4;
using MobileClient.Messages;
using MobileClient.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PAClientShared;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfile : ContentPage
	{
        /// <summary>
        /// App id passed in at construction and handed on to the Devices page.
        /// </summary>
        string m_appID = null;
        private static IPALog m_log;
        private static IPALog log { get { if (m_log == null) { m_log = PAClientShared.Logging.GetClassLogger(""); } return m_log; } }
        MyProfileViewModel m_model = null;

        public MyProfile(string appId)
		{
            m_appID = appId;
			InitializeComponent ();
            // Each SafeClicked raise pushes a new Devices modal for the same app id.
            MyDevicesbutton.SafeClicked += MyDevicesbutton_Clicked;
		}

        private void MyDevicesbutton_Clicked(object sender, EventArgs e)
        {
            Navigation.PushModalAsync(new Devices(m_appID));            
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The view model is read here on each appearance rather than in the constructor, so
            // OnBack and OnBnClickEdit depend on the page having appeared first.
            m_model = (MyProfileViewModel)BindingContext;

            Task.Factory.StartNew(() =>
            {
                Thread.Sleep(250); // Let things load, then subscribe and check permissions...
                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString(), FieldValidationError);
                log.InfoFormat("{0} OnAppearing Task has subscribed to messages", this.GetType().Name);
            });
        }

        private void FieldValidationError(VVMessages obj)
        {
            DependencyService.Get<IMessage>().LongAlertError(obj.String1);
            // Only the USERNAME key moves focus; any other key just shows the alert text from
            // String1.
            switch(obj.String2)
            {
                case "USERNAME": userName.Focus(); break;                
            }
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

        private void OnBack(object sender, System.EventArgs args)
        {
            // An invalid profile keeps the modal open.
            if (!m_model.IsValidProfile()) { return; }
            Navigation.PopModalAsync();
        }

        private async void OnBnClickEdit(object sender, System.EventArgs args)
        {
            try
            {
                await CrossMedia.Current.Initialize();
                // Gives up only when neither source is available; the sheet below still offers
                // both choices when only one is.
                if (!CrossMedia.Current.IsPickPhotoSupported && !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await DisplayAlert("Permission problem", "Can't pick or take a photo", "OK");
                    return;
                }

                MediaFile mediaFile = null;

                var reply = await DisplayActionSheet("", "Cancel", null, "Pick photo", "Take photo");
                // Cancel, a dismissed sheet or a cancelled picker leaves mediaFile null, so the
                // thumbnail stays unchanged.
                switch (reply)
                {
                    case "Pick photo":
                        mediaFile = await CrossMedia.Current.PickPhotoAsync();
                        break;
                    case "Take photo":
                        mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = "Sample", Name = "test.jpg" });
                        break;
                }

                if (mediaFile != null)
                {
                    // SetThumbnail is handed the stream before Dispose, so it runs while the media
                    // file is still open.
                    m_model.SetThumbnail(mediaFile.GetStream());
                    mediaFile.Dispose(); // There is a leak if this is not Disposed of...
                }
            }
            catch (Exception e) { EH.StdLogException(log, e); }
        }
    }
}
