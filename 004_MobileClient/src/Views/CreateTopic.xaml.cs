/*
 * Runs the topic-creation page. OnBeforeTopic pushes a loading popup only if the bound
 * CreateTopicViewModel accepts the input. While the page is visible it handles two MessagingCenter
 * events. A completed attempt closes the popup, toasts the outcome and closes the modal page,
 * while a validation error toasts the error and may refocus a field.
 */
using System;
using MobileClient.Messages;
using MobileClient.ViewModels;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PAClientShared;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CreateTopic : ContentPage
	{
		private static IPALog m_log;
		private static IPALog log{ get { if( m_log == null )
			{
				m_log = Logging.GetClassLogger("");
			}
			return m_log;
			}  }

		public CreateTopic ()
		{
			InitializeComponent ();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			topicName.Focus();

			MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.TopicCreateAttemptComplete.ToString(), OnTopicCreated);
			MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString(), FieldValidationError);
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing ();

			MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.TopicCreateAttemptComplete.ToString());
			MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.FieldValidationError.ToString());
		}

		private void FieldValidationError(VVMessages obj)
		{
			DependencyService.Get<IMessage>().LongAlertError(obj.String1);

			// String2 names the offending field; only "NAME" moves focus, and any other value just
			// leaves the alert shown.
			switch (obj.String2)
			{
				case "NAME":
					topicName.Focus();
					break;
				default:
					break;
			}
		}

		public void OnBeforeTopic(object sender, EventArgs args)
		{
			CreateTopicViewModel vm = (CreateTopicViewModel)BindingContext;

			// A rejected check returns before any popup is pushed, so no popup waits for a
			// completion message.
			if (vm.CanCreateTopic(false) == false)
			{
				return;
			}

			PopupPage popup = new LoadingPopupPage();

			Navigation.PushPopupAsync(popup);
		}

		private void OnTopicCreated(VVMessages obj)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// Pops only when a popup is open, so a result arriving without the loading popup
				// does not pop an empty stack.
				if (PopupNavigation.PopupStack.Count > 0)
				{
					PopupNavigation.PopAsync(true);
				}

				DependencyService.Get<IMessage>().LongAlert(obj.DTO.Result ? "Success!" : "Failure " + obj.DTO.MessageText);

				Navigation.PopModalAsync();
			});
		}
	}
}
