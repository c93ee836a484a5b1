/*
 * Modal page that shows a single message and closes itself with a back button.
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
    public partial class ViewMessage : ContentPage
    {
        public ViewMessage(MessageItem mi)
        {
            InitializeComponent();

            (this.BindingContext as MessageItem).Load(mi);
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }
    }
}
