/*
 * Modal page that shows a profile chosen by its master profile ID. Tapping the address starts an
 * email.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PAClientShared;

using MobileClient.ViewModels;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewProfile : ContentPage
    {
        public ViewProfile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parameterless constructor leaves MasterProfileID unset. This one passes the ID to
        /// the view model after InitializeComponent supplies it.
        /// </summary>
        public ViewProfile(string masterProfileID)
        {
            InitializeComponent();
            (BindingContext as ViewProfileViewModel).MasterProfileID = masterProfileID;
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        void OnEmailTap(object sender, EventArgs args)
        {
            if (!string.IsNullOrEmpty(email.Text))
            {
                var uri = string.Format("mailto:{0}", (email.Text)); // Uri passed will depend on platform and scenario
                Device.OpenUri(new Uri(uri));
            }
        }
    }
}
