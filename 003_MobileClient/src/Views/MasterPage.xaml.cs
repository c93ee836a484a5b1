/*
 * Code behind the account list. A tap raises AccountSelected, the delete and register buttons call
 * the MasterViewModel, and failures appear as alerts. Each registration gets a fresh
 * CancellationTokenSource that the cancel button signals, and its progress is drawn on a progress
 * bar.
 */
using System;
using System.Threading;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterPage : ContentPage
	{
		private CancellationTokenSource _registration;

		public MasterPage()
		{
			InitializeComponent();
		}

		public event EventHandler<AccountSelectedEventArgs> AccountSelected;

		/// <summary>
		/// The binding context must be a MasterViewModel before any handler runs, or this cast
		/// throws.
		/// </summary>
		private MasterViewModel MasterViewModel => (MasterViewModel)BindingContext;

		private void AccountOnTapped(object sender, ItemTappedEventArgs e)
		{
			AccountSelected?.Invoke(this, new AccountSelectedEventArgs((AccountViewModel)e.Item));
		}

		private async void DeleteOnClicked(object sender, EventArgs e)
		{
			// The tapped button's binding context is the account of its list row.
			var account = (AccountViewModel)((BindableObject)sender).BindingContext;
			try
			{
				await MasterViewModel.DeleteAccountAsync(account);
			}
			catch (Exception exception)
			{
				await DisplayAlert("Not deleted", exception.Message, "OK");
			}
		}

		private async void RegisterOnClicked(object sender, EventArgs e)
		{
			_registration = new CancellationTokenSource();
			SetRegistering(true);
			try
			{
				// Progress<T> posts each report to the context it was created on, here the UI
				// thread, so the bar can be set directly.
				var progress = new Progress<double>(value => RegisterProgressBar.Progress = value);
				await MasterViewModel.RegisterAccountAsync(UsernameEntry.Text ?? string.Empty, progress, _registration.Token);
				// The entry is cleared only after a successful registration. A cancelled one shows
				// nothing, and any other error shows its message.
				UsernameEntry.Text = null;
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception exception)
			{
				await DisplayAlert("Not registered", exception.Message, "OK");
			}
			finally
			{
				SetRegistering(false);
			}
		}

		private void CancelOnClicked(object sender, EventArgs e)
		{
			// Before any registration has started, the field is null and Cancel does nothing.
			_registration?.Cancel();
		}

		private void SetRegistering(bool registering)
		{
			RegisterButton.IsEnabled = !registering;
			// The bar is reset both at the start and at the end, so a new run never shows the
			// previous value.
			RegisterProgressBar.Progress = 0;
			RegisterProgressBar.IsVisible = registering;
			CancelButton.IsVisible = registering;
		}
	}
}
