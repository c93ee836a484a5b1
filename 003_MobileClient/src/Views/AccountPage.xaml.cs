/*
 * Shows an account's rooms and users and turns choices made on them into navigation. Tapping a
 * room or adding one sets the view model's SelectedRoom, and the PropertyChanged handler reacts by
 * popping to the root and pushing a RoomPage for that room. Tapping a user instead looks up or
 * creates a one-user room in the database and navigates straight to it without touching the
 * selection. When the page appears as the first page of the navigation stack, the selection is
 * cleared, so a later selection starts from null. Each database action opens its own
 * DatabaseContext, disposed when its block ends, and view model collections are updated only after
 * the database call returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Chat.Common;
using MobileClient.Data;
using MobileClient.Data.Models;
using MobileClient.Platforms;
using MobileClient.ViewModels;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;
using Page = Xamarin.Forms.Page;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountPage
    {
        /// <summary>
        /// Holds the model whose events are subscribed. When BindingContextChanged fires,
        /// BindingContext already holds the new value, so this field is the only way to reach the
        /// old model to detach it.
        /// </summary>
        private AccountViewModel _bindingContext;
        
        public AccountPage()
        {
            InitializeComponent();
            
            // Appearing resets the selection when the page is back at the root, and
            // BindingContextChanged moves event subscriptions to each new AccountViewModel.
            Appearing += OnAppearing;
            BindingContextChanged += OnBindingContextChanged;
        }

        /// <summary>
        /// On a context switch, the old model's PropertyChanged and DecryptionFailed are detached and
        /// its selection cleared before the new model is wired up, so a stale SelectedRoom cannot
        /// push a page and a stale failure cannot prompt for the new account.
        /// </summary>
        private async void OnBindingContextChanged(object sender, EventArgs eventArgs)
        {
            if (_bindingContext != null)
            {
                _bindingContext.PropertyChanged -= AccountViewModelOnPropertyChanged;
                _bindingContext.DecryptionFailed -= OnDecryptionFailed;
                await _bindingContext.SetSelectedRoomAsync(null);
            }
            
            // If the new context is not an AccountViewModel, _bindingContext keeps the old
            // reference, so the next change detaches from it and clears its selection again;
            // removing a handler that is not attached does nothing.
            if (BindingContext is AccountViewModel model)
            {
                model.PropertyChanged += AccountViewModelOnPropertyChanged;
                model.DecryptionFailed += OnDecryptionFailed;
                _bindingContext = model;

                // Drops any RoomPage or UserPage that was pushed for the previous account.
                await Navigation.PopToRootAsync();
            }
        }
        
        private async void AccountViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only SelectedRoom changes lead to navigation, and a null selection is ignored, so
            // clearing the selection never pushes a page.
            if (e.PropertyName != nameof(AccountViewModel.SelectedRoom))
                return;
            
            if (!(BindingContext is AccountViewModel accountViewModel)) 
                return;
            
            var roomViewModel = accountViewModel.SelectedRoom;
            if (roomViewModel != null)
            {
                await NavigateAsync(roomViewModel);
            }
        }

        private async void OnDecryptionFailed(object sender, DecryptionFailedEventArgs e)
        {
            if (!(BindingContext is AccountViewModel accountViewModel))
                return;

            await MainThreadSwitcher.GetInstance();
            
            // Only InvalidKey offers to remove the key. Every other reason falls to the default
            // branch, which just informs the user.
            switch (e.Reason)
            {
                case DecryptionFailedReason.InvalidKey:
                {
                    var result = await DisplayAlert(title: "Decryption failed",
                        message: $"Decryption failed on one or more messages from {e.From}.  Do you want to remove the (probably incorrect) key from your account?",
                        accept: "Remove",
                        cancel: "Cancel");
                    
                    if (!result)
                        return;
                    
                    using var db = await DatabaseContext.CreateAsync().ConfigureAwait(true);

                    // The key ID comes from the stored user; the ?. passes null to RemoveKeyAsync
                    // when that user has no key.
                    var queryUser = await db.GetUserAsync(accountViewModel.Id, e.From);
          
                    await db.RemoveKeyAsync(queryUser.Key?.KeyId);

                    // The in-memory user is cleared as well, so the UI drops the key without a
                    // reload. Matching is by exact name, and a user with no view model is skipped.
                    var userViewModel = accountViewModel.Users.FirstOrDefault(u => u.Name == e.From);
                    if (userViewModel != null)
                    {
                        userViewModel.Key = null;
                        userViewModel.KeyId = null;
                    }
                    
                    break;
                }
                default:
                {
                    await DisplayAlert(title: "Key not found",
                        message: $"Decryption failed on one or more messages from {e.From} because no key was found.",
                        cancel: "OK");
                    
                    break;
                }
            }
        }

        private async void AddRoomButtonOnClicked(object sender, EventArgs e)
        {
            if (!(BindingContext is AccountViewModel accountViewModel)) 
                return;
            
            // A new, unsaved room marked as pending. Setting it as selected triggers navigation
            // through the PropertyChanged handler.
            var roomViewModel = accountViewModel.CreateRoomViewModel(pending: true);
            await SelectRoomAsync(roomViewModel);
        }

        private Task SelectRoomAsync(RoomViewModel roomViewModel)
        {
            if (!(BindingContext is AccountViewModel accountViewModel)) 
                return Task.CompletedTask;
            
            return accountViewModel.SetSelectedRoomAsync(roomViewModel);
        }

        /// <summary>
        /// Pops first so that at most one room page sits above this one; for example, with a
        /// RoomPage open, tapping a user replaces it rather than stacking a second.
        /// </summary>
        private async Task NavigateAsync(RoomViewModel roomViewModel)
        {
            await Navigation.PopToRootAsync();
            var conversationPage = new RoomPage {BindingContext = roomViewModel};
            await Navigation.PushAsync(conversationPage);
        }

        private async void OnAppearing(object sender, EventArgs e)
        {
            KeyboardService.HideKeyboard();

            // Appearing also fires when a pushed page is popped. The selection is cleared only
            // when this page is first in the navigation stack; if it was pushed on top of another
            // page, SelectedRoom is left as it is.
            var isStackRoot = Navigation.NavigationStack.FirstOrDefault() == this;
            if (isStackRoot)
                await SelectRoomAsync(null);
        }

        private async void UserInfoButtonOnClicked(object sender, EventArgs e)
        {
            if (!(BindingContext is AccountViewModel accountViewModel))
                return;
            
            if (!(sender is VisualElement visualElement))
                return;
            
            // The button's binding context is its list row's item, which identifies the user.
            if (!(visualElement.BindingContext is UserViewModel userViewModel))
                return;

            var userPage = new UserPage(accountViewModel, userViewModel);
            await Navigation.PushAsync(userPage);
        }

        private async void RoomOnDelete(object sender, EventArgs e)
        {
            if (!(BindingContext is AccountViewModel accountViewModel))
                return;
            
            if (!(sender is VisualElement element))
                return;

            if (!(element.BindingContext is RoomViewModel roomViewModel))
                return;

            var result = await DisplayAlert(title: "Delete Conversation", 
                message: "Delete this conversation?", 
                accept: "Delete", 
                cancel: "Cancel");
            
            // Cancel returns before any database change, so the list stays intact.
            if (result == false)
                return;

            // The database delete runs before the list removal; if it throws, Rooms.Remove is
            // never reached and the room stays in the list.
            using (var db = await DatabaseContext.CreateAsync().ConfigureAwait(true))
            {
                await db.DeleteRoomAsync(roomViewModel.Id);
            }

            accountViewModel.Rooms.Remove(roomViewModel);
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // The cast assumes every item in this list is a RoomViewModel. Selecting it navigates
            // through the PropertyChanged handler.
            var roomViewModel = (RoomViewModel) e.ItemData;
            await SelectRoomAsync(roomViewModel);
        }

        private async void OnUserTapped(object sender, ItemTappedEventArgs e)
        {
            if (!(BindingContext is AccountViewModel accountViewModel))
                return;

            if (!(e.ItemData is UserViewModel userViewModel))
                return;
            
            RoomViewModel roomViewModel;
            
            using (var db = await DatabaseContext.CreateAsync().ConfigureAwait(true))
            {
                // A direct conversation is looked up by a one-element username list, so the same
                // call returns the existing room or stores a new one.
                var usernames = new List<string> {userViewModel.Name};
                var roomModel = await db.GetOrCreateRoomAsync(accountViewModel.Id, usernames).ConfigureAwait(true);
                roomViewModel = await accountViewModel.GetOrCreateRoomViewModelAsync(roomModel, db).ConfigureAwait(true);
            }

            // Navigates directly rather than through SelectedRoom, so the current selection is
            // left unchanged.
            await NavigateAsync(roomViewModel).ConfigureAwait(true);
        }

        private async void AddUserOnTapped(object sender, EventArgs e)
        {
            if (!(BindingContext is AccountViewModel accountViewModel))
                return;
            
            var result = await DisplayPromptAsync("Add User", 
                null,
                accept: "OK",
                cancel: "Cancel", 
                placeholder: "Username", 
                maxLength: Validation.UsernameMaxLength,
                keyboard: Keyboard.Email,
                initialValue: null).ConfigureAwait(true);
            
            // null means the prompt was cancelled. An empty string from OK still goes on to the
            // lookup.
            if (result is null)
                return;
                
            try
            {
                using (var db = await DatabaseContext.CreateAsync().ConfigureAwait(true))
                {
                    var userModel = await db.GetOrAddUserAsync(accountViewModel.Id, result).ConfigureAwait(true);
                    // The shared key is derived only for a user who has none. IsValid is set and
                    // saved only after UpdateSharedKeyAsync returns, so if that call fails the
                    // flag is never saved.
                    if (userModel.DerivedSharedKey == null)
                    {
                        await accountViewModel.UpdateSharedKeyAsync(userModel).ConfigureAwait(true);
                        userModel.IsValid = true;
                        await db.SaveChangesAsync().ConfigureAwait(true);
                    }
                    
                    // Reloads the users through the same context, so the added user appears in the
                    // list.
                    await accountViewModel.RefreshUsersAsync(db).ConfigureAwait(true);
                }
            }
            catch (CommonHttpResponseException httpResponseException) when (httpResponseException.StatusCode == HttpStatusCode.NotFound)
            {
                await DisplayAlert("User not found", "Sorry, that user appears to be unavailable", "OK");
            }
            catch
            {
                await DisplayAlert("Network Error", "Please try again later.", "OK");
            }
        }
    }
}
