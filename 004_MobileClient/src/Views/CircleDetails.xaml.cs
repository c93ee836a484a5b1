using System;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    /// <summary>
    /// A circle's name, description and members; a member can be removed from the circle.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CircleDetails : ContentPage
    {
        public CircleDetails(string appID)
        {
            InitializeComponent();
            ((CircleDetailsViewModel)BindingContext).AppID = appID;
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }
    }
}
