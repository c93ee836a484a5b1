using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

using MobileClient.Messages;


namespace MobileClient.Views
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class EditTopic : ContentPage
	{
		/// <summary>
		/// Create an instance
		/// </summary>
		public EditTopic( string channelID )
		{
			// InitializeComponent must run first so BindingContext holds the EditTopicViewModel.
			InitializeComponent();
			( (MobileClient.ViewModels.EditTopicViewModel)this.BindingContext ).TopicID = channelID;
		}

		/// <summary>
		/// On appearing
		/// </summary>
		protected override void OnAppearing()
		{
			base.OnAppearing();
			// Validation messages and the topic update are handled only while this page is visible
			// and are dropped in OnDisappearing; the busy popup over it does not hide it.
			MessagingCenter.Subscribe<VVMessages>( this, VVMEvents.FieldValidationError.ToString(), FieldValidationError );
			MessagingCenter.Subscribe<VVMessages>( this, VVMEvents.TopicUpdated.ToString(), this.OnTopicUpdated );

			// focus our text field
			this.topicName.Focus();
		}

		/// <summary>
		/// On disappearing
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			MessagingCenter.Unsubscribe<VVMessages>( this, VVMEvents.FieldValidationError.ToString() );
			MessagingCenter.Unsubscribe<VVMessages>( this, VVMEvents.TopicUpdated.ToString() );

		}

		/// <summary>
		/// Missing or invalid field encoutnered
		/// </summary>
		/// <param name="obj"></param>
		private void FieldValidationError( VVMessages obj )
		{
			DependencyService.Get<IMessage>().LongAlertError( obj.String1 );
			switch( obj.String2 )
			{
				case "NAME":
					this.topicName.Focus();
					break;
			}
		}

		/// <summary>
		/// Topic has been updated
		/// </summary>
		/// <param name="obj"></param>
		private void OnTopicUpdated( VVMessages obj )
		{
			// hide this popup
			PopupNavigation.PopAsync( true );
			// The busy popup is popped first, then this modal page, returning to the caller.
			this.Navigation.PopModalAsync();
		}

		/// <summary>
		/// Handle the save button clicked
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="args">event bits</param>
		public void OnSave( object sender, EventArgs args )
		{
			// typed view model
			ViewModels.EditTopicViewModel model = (ViewModels.EditTopicViewModel)this.BindingContext;

			// do we need to do a popup?
			if( !model.CanSaveTopic( false ) == true )
				return;			// nope not valid

			// The popup stays up until OnTopicUpdated pops it.
			LoadingPopupPage showLC = new LoadingPopupPage();

			this.Navigation.PushPopupAsync( showLC, true );
		}

		/// <summary>
		/// Handle the back button clicked
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="args">event bits</param>
		public void OnBack( object sender, EventArgs args )
		{
			// pop this page off the stack
			this.Navigation.PopModalAsync();
		}
	}
}
