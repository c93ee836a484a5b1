/*
 * Modal page that shows one image file, passed to its ViewImageViewModel, and closes itself with a
 * back button.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PAClientShared;

using MobileClient.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewImage : ContentPage
    {
        public ViewImage(string imageFile)
        {
            InitializeComponent();

            (this.BindingContext as ViewImageViewModel).ImageFile = imageFile;
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }
    }
}
