/*
 * Loading page that shows startup progress and sizes a hero image to the page's orientation. The
 * constructor subscribes to startup messages, turns each message's integer code into status text,
 * and sets the label on the main thread. Size changes rerun the image selection.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileClient.Messages;
using PAClientShared;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loading : ContentPage
    {
        public Loading()
        {
            InitializeComponent();

            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.StartupEvent.ToString(), OnStatusChange);

            this.SizeChanged += OnSizeChanged;

            SetHeroImage();
        }

        private void OnStatusChange(VVMessages obj)
        {

            // Int1 carries a StartupEvents value as an int. A value with no matching case leaves
            // status empty, which clears the label.
            var startupEvent = (StartupEvents)obj.Int1;

            string status = "";
            switch (startupEvent)
            {
                case StartupEvents.Started:
                    status = "Starting up search engine";
                    break;
                case StartupEvents.DeviceKeysCreating:
                    status = "Creating public/private key pair..." + Environment.NewLine + "(this can take a while)";
                    break;
                case StartupEvents.DeviceKeysCreated:
                    status = "RSA keys created";
                    break;
                case StartupEvents.DiscoveringCircles:
                    status = "Discovering circles";
                    break;
                case StartupEvents.Done:
                    status = "All done!";
                    break;
            }
            // The label is set on the main thread because the message may arrive on another
            // thread.
            Device.BeginInvokeOnMainThread(() => {
                lblStatus.Text = status;
                });
        }

        private void OnSizeChanged(object sender, EventArgs e)
        {
            SetHeroImage();
        }
        private void SetHeroImage()
        {
            // Height stays -1 until the first layout. SizeChanged calls this again once real
            // dimensions exist.
            if (Height == -1)
                return;
            // A 400x800 page picks the portrait image; a square page counts as landscape.
            heroImage.Source = ImageSource.FromFile(Height > Width ? "portrait_black.png" : "landscape_black.png");
            // Phones get 250 in portrait and 160 in landscape. Other idioms get 520 and 360.
            if (Device.Idiom == Xamarin.Forms.TargetIdiom.Phone)
            {
                heroImage.HeightRequest = 250;
                if (Height > Width)
                    heroImage.HeightRequest = 250;
                else
                    heroImage.HeightRequest = 160;
            }
            else
            {
                if (Height > Width)
                    heroImage.HeightRequest = 520;
                else
                    heroImage.HeightRequest = 360;
            }
        }
    }
}
