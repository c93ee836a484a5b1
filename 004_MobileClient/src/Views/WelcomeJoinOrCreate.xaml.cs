using System;
using MobileClient.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WelcomeJoinOrCreate : ContentPage
    {
        public WelcomeJoinOrCreate()
        {
            InitializeComponent();

            SizeChanged += OnSizeChanged;

            // Setting the hero image must be done AFTER the SizeChanged event has been subscribed to.
            // Apparently that event is ALWAYS fired at least once so the screens are given a chance to
            // adjust before they are loaded. If this is not done, on older devices, the graphic may
            // not lay out correctly.
            SetHeroImage();
        }

        #region event handlers

        private void JoinCircle(object sender, EventArgs args)
        {
            Navigation.PushModalAsync(new JoinCircle());
        }

        private void CreateCircle(object sender, EventArgs args)
        {
            Navigation.PushModalAsync(new CreateCircle());
        }

        /// <summary>
        /// Runs on every size change, so a rotation swaps the hero image and its height.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs e)
        {
            SetHeroImage();
        }
        #endregion

        #region helpers

        private void SetHeroImage() {
            // Height is -1 before the first layout, so nothing is set until a real size arrives
            // through SizeChanged.
            if (this.Height == -1)
                return;

            // Equal height and width counts as landscape.
            heroImage.Source = ImageSource.FromFile(this.Height > this.Width ? "portrait_black.png" : "landscape_black.png");

            // Phones get 250 in portrait and 160 in landscape; other idioms get 520 and 360.
            if (Device.Idiom == TargetIdiom.Phone)
            {
                heroImage.HeightRequest = 250;

                if (this.Height > this.Width)
                    heroImage.HeightRequest = 250;
                else
                    heroImage.HeightRequest = 160;
            }
            else
            {
                if (this.Height > this.Width)
                    heroImage.HeightRequest = 520;
                else
                    heroImage.HeightRequest = 360;
            }
        }
        #endregion
    }
}
