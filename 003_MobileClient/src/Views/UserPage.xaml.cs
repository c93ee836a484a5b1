/*
 * Gives the user a page for one contact where they can block or unblock them and generate, export
 * or remove the shared key kept for them. Button handlers read and write the injected
 * UserViewModel and AccountViewModel. Each key change opens a new DatabaseContext, loads the user
 * record, has the account view model update its key encryption key, and saves. Generating a key
 * always goes straight on to exporting it, which shares a link on iOS and opens KeyPage on other
 * platforms. UpdateButtons must run after any change to whether a key exists.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileClient.Data;
using MobileClient.Data.Models;
using MobileClient.ViewModels;

using Microsoft.EntityFrameworkCore;

using Chat.Common;

namespace MobileClient.Views
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class UserPage : ContentPage
    {
        /// <summary>
        /// Base address passed to GetKeyUrl when the iOS share link is built.
        /// </summary>
        private const string ServerUrlString = "https://keyserver.example";

        private readonly AccountViewModel _accountViewModel;
        private readonly UserViewModel _userViewModel;

        public UserPage(AccountViewModel accountViewModel, UserViewModel userViewModel)
        {
            InitializeComponent();
            this._accountViewModel = accountViewModel;
            this._userViewModel = userViewModel;
            // Sets the export and remove controls from HasKey before the page is shown.
            this.UpdateButtons();

            BindingContext = userViewModel;
            Title = userViewModel.Name;
        }

        /// <summary>
        /// Export and remove have nothing to act on without a key, so each button and its label
        /// follow HasKey together.
        /// </summary>
        private void UpdateButtons()
        {
            ExportKeyButton.IsEnabled = _userViewModel.HasKey;
            ExportKeyLabel.IsEnabled = _userViewModel.HasKey;
            RemoveKeyButton.IsEnabled = _userViewModel.HasKey;
            RemoveKeyLabel.IsEnabled = _userViewModel.HasKey;
        }

        private async void BlockButtonOnClicked(object sender, EventArgs e)
        {
            // Sends the opposite of the current state and flips the local flag only after
            // BlockAsync completes, so a blocked contact becomes unblocked and an unblocked one
            // becomes blocked.
            await _accountViewModel.BlockAsync(_userViewModel.Name, !_userViewModel.IsBlocked);
            _userViewModel.IsBlocked = !_userViewModel.IsBlocked;
        }

        private async void GenerateKeyButtonOnClicked(object sender, EventArgs e)
        {
            // The user is asked to confirm only when an existing key would be replaced; a first
            // key is generated without a prompt.
            if (_userViewModel.HasKey)
            {
                if (await DisplayAlert("Generate Key", "Are you sure you want to generate a new key?", "Generate", "Cancel") == false)
                {
                    return;
                }
            }

            // Export runs straight after generation so the new key is shared at once; any
            // exception from either step shows the same network error.
            try
            {
                await GenerateKeyAsync();
                await ExportKeyAsync();
            }
            catch
            {
                await DisplayAlert("Network Error", "Currently unable to generate a key.  Please try again later.", "OK");
            }

        }

        private async void ExportKeyButtonOnClicked(object sender, EventArgs e)
        {
            try
            {
                await ExportKeyAsync();
            }
            catch
            {
                await DisplayAlert("Network Error", "Currently unable to export the key.  Please try again later.", "OK");
            }
        }

        private async System.Threading.Tasks.Task ExportKeyAsync()
        {
            // The user record is reloaded, its key encryption key is refreshed and saved, and
            // DerivedSharedKey is copied into the view model because the iOS branch below reads
            // it.
            using (DatabaseContext db = await DatabaseContext.CreateAsync())
            {
                UserModel user = await db.Users.FindAsync(_userViewModel.Id);
                await _accountViewModel.UpdateKeyEncryptionKeyAsync(user);
                await db.SaveChangesAsync();
                _userViewModel.DerivedSharedKey = user.DerivedSharedKey;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // Encrypts the key with the derived shared key, then builds a link from the
                // account name, contact name, key id and encrypted bundle and hands it to the
                // platform share service.
                byte[] keyBundle = Chat.Messaging.Crypto.HashThenEncryptKey(_userViewModel.Key, _userViewModel.DerivedSharedKey);
                Uri uri = Chat.Messaging.Crypto.GetKeyUrl(ServerUrlString, _accountViewModel.Name, _userViewModel.Name, _userViewModel.KeyId, keyBundle);
                await DependencyService.Get<Platforms.IShare>().ShareAsync(uri, "Share key");
            }
            else
            {
                await Navigation.PushAsync(new KeyPage(_accountViewModel, _userViewModel));
            }
        }

        private async void RemoveKeyClicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Remove Key", "Are you sure you want to remove this key?", "Remove", "Cancel") == false)
            {
                return;
            }

            using (DatabaseContext db = await DatabaseContext.CreateAsync())
            {
                // The key row is removed and the view model's key fields are cleared first, so the
                // key encryption key is then recalculated for a user with no key.
                await db.RemoveKeyAsync(_userViewModel.KeyId);
                _userViewModel.Key = null;
                _userViewModel.KeyId = null;

                UserModel user = await db.Users.FindAsync(_userViewModel.Id);
                await _accountViewModel.UpdateKeyEncryptionKeyAsync(user);
                await db.SaveChangesAsync();
            }

            // Refreshes the buttons from HasKey now that the key fields are null.
            this.UpdateButtons();
        }

        private async System.Threading.Tasks.Task GenerateKeyAsync()
        {
            // The new random key gets a new GUID string as its id.
            byte[] key = Chat.Messaging.Crypto.GenerateKey();
            string keyId = Guid.NewGuid().ToString();
            KeyModel keyModel = new KeyModel() { KeyId = keyId, Key = key };
            
            using (DatabaseContext db = await DatabaseContext.CreateAsync())
            {
                // Loads the user together with its current Key relation before the new KeyModel is
                // assigned; SingleAsync throws unless exactly one user has this id.
                UserModel user = await db.Users.Include(userModel => userModel.Key).SingleAsync(userModel => userModel.Id == _userViewModel.Id);
                user.Key = keyModel;
                await db.SaveChangesAsync();
                _userViewModel.Key = key;
                _userViewModel.KeyId = keyId;

                // Runs after the new key is saved and copied into the view model, so the update
                // sees the new key.
                await _accountViewModel.UpdateKeyEncryptionKeyAsync(user);
            }

            this.UpdateButtons();
        }
    }
}
