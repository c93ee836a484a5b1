/*
 * Connects the account list to the conversation page. Tapping an account sets
 * MasterViewModel.SelectedAccount, and the change handler rebinds the single AccountPage to that
 * account and closes the flyout.
 */
using System.ComponentModel;
using MobileClient.ViewModels;
using Xamarin.Forms;

namespace MobileClient.Views
{
	/// <summary>
	/// The accounts as the flyout, the selected account's conversations as the detail.
	/// </summary>
	public class MainPage : FlyoutPage
	{
		private readonly MasterViewModel _masterViewModel;
		private readonly AccountPage _accountPage = new AccountPage();

		public MainPage(MasterViewModel masterViewModel)
		{
			_masterViewModel = masterViewModel;
			var masterPage = new MasterPage { BindingContext = masterViewModel };
			masterPage.AccountSelected += (sender, args) => _masterViewModel.SelectedAccount = args.Account;
			Flyout = masterPage;
			Detail = new NavigationPage(_accountPage);
			// The flyout starts open, since no account has been chosen yet.
			IsPresented = true;
			masterViewModel.PropertyChanged += MasterViewModelOnPropertyChanged;
		}

		private void MasterViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(MasterViewModel.SelectedAccount))
				return;

			// The update is posted to the main thread, so it works whatever thread raises
			// PropertyChanged. Clearing the selection reopens the flyout.
			Device.BeginInvokeOnMainThread(() =>
			{
				_accountPage.BindingContext = _masterViewModel.SelectedAccount;
				IsPresented = _masterViewModel.SelectedAccount == null;
			});
		}
	}
}
