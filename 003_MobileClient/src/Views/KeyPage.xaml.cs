/*
 * Lets the user share an encrypted form of the user's key as a link, either through the platform
 * share service or as a QR code shown on a modal page. Both button handlers build the same link
 * through GetKeyUrl, which combines the account and user view models passed to the constructor.
 */
using System;

using MobileClient.ViewModels;
using MobileClient.Platforms;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Chat.Messaging;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class KeyPage : ContentPage
    {
        private readonly AccountViewModel _accountViewModel;
        private readonly UserViewModel _userViewModel;

        public KeyPage(
            AccountViewModel accountViewModel,
            UserViewModel userViewModel)
        {
            InitializeComponent();

            _accountViewModel = accountViewModel;
            _userViewModel = userViewModel;
        }
        private async void ExportKeyOnClicked(object sender, EventArgs e)
        {
            Uri keyUrl = GetKeyUrl();

            await DependencyService.Get<IShare>().ShareAsync(keyUrl, "Share key");
        }

        private async void QrCodeButtonClicked(object sender, EventArgs e)
        {
            Uri keyUrl = GetKeyUrl();
            var qrCodePage = new QrCodePage(keyUrl);
            // Tapping the QR code closes the modal page again.
            qrCodePage.Tapped += async (o, args) => await Navigation.PopModalAsync();
            await Navigation.PushModalAsync(qrCodePage);
        }

        private Uri GetKeyUrl()
        {
            // Only the output of HashThenEncryptKey goes into the link, not the raw key.
            byte[] encryptedKey = Crypto.HashThenEncryptKey(_userViewModel.Key, _userViewModel.DerivedSharedKey);

            return Crypto.GetKeyUrl("https://keys.example", _accountViewModel.Name, _userViewModel.Name, _userViewModel.KeyId, encryptedKey);
        }
    }
}
