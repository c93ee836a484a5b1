/*
 * Page for editing circle settings. The constructor hands the app ID to the view model bound in
 * XAML, and OnSave shows a loading popup. A CircleSettingsChanged message received while the page
 * is visible closes that popup and then the modal page. OnBack leaves without waiting for any
 * message.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using MobileClient.ViewModels;
using MobileClient.Messages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EditCircle : ContentPage
	{
		string m_appID;

		public EditCircle(string appID)
		{
			InitializeComponent();

			m_appID = appID;

			((EditCircleViewModel)BindingContext).AppID = m_appID;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Handled only while this page is visible; the busy popup over it does not hide it.
			MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString(), OnCircleUpdated);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString());
		}

		private void OnCircleUpdated(VVMessages obj)
		{
			PopupNavigation.PopAsync(true);
			Navigation.PopModalAsync();
		}

		public void OnSave(object sender, EventArgs args)
		{
			PopupPage popup = new LoadingPopupPage();

			Navigation.PushPopupAsync(popup);
		}

		public void OnBack(object sender, EventArgs args)
		{
			Navigation.PopModalAsync();
		}
	}
}
