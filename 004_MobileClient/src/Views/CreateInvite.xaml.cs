using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

using MobileClient.Messages;


namespace MobileClient.Views
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class CreateInvite : ContentPage
	{
		/// <summary>
		///  
		/// </summary>
		public CreateInvite( string appID )
		{
			// Stored before InitializeComponent so OnCreateInviteComplete can open PendingInvites
			// for the same app.
			m_appID = appID;

			// InitializeComponent must run first, because the XAML creates the view model read
			// from BindingContext below.
			InitializeComponent();

			// save his typed viewmodel
			m_model = (ViewModels.CreateInviteViewModel)this.BindingContext;
			//our model needs the app id
			m_model.AppID = m_appID;
		}

		private static PAClientShared.IPALog log
		{
			get
			{
				if( m_log == null )
					m_log = PAClientShared.Logging.GetClassLogger( "" );
				return m_log;
			}
		}

		/// <summary>
		/// Missing or invalid field encountered
		/// </summary>
		/// <param name="obj"></param>
		private void FieldValidationError( VVMessages obj )
		{
			DependencyService.Get<IMessage>().LongAlertError( obj.String1 );
			// String2 names the field that failed; unknown keys only show the alert and move no
			// focus.
			switch( obj.String2 )
			{
				case "NAME":
					teName.Focus();
					break;

				case "EMAIL":
					Email.Focus();
					break;
			}
		}

		/// <summary>
		/// Page is appearing
		/// </summary>
		protected override void OnAppearing()
		{
			// put logic here which should run immediately after
			// the page has been initialized
			base.OnAppearing();
			// Subscriptions live only while the page is shown and are undone in OnDisappearing, so
			// a hidden page never reacts to another page's validation or completion messages.
			MessagingCenter.Subscribe<VVMessages>( this, VVMEvents.FieldValidationError.ToString(), FieldValidationError );
			MessagingCenter.Subscribe<VVMessages>( this, VVMEvents.OperationComplete.ToString(), OnCreateInviteComplete );

			log.InfoFormat( "{0} OnAppearing Task has subscribed to messages", this.GetType().Name );
			// The wait runs on a worker thread so the UI thread is not blocked; focus must go back
			// through BeginInvokeOnMainThread because views may only be touched on the main
			// thread.
			Task.Factory.StartNew( () =>
			{
				// pause the abitrary amount so the form shows first
				// then put it in
				System.Threading.Thread.Sleep( 1250 );
				Device.BeginInvokeOnMainThread( () =>
				{
					teName.Focus();
				} );
			} );
		}

		/// <summary>
		/// Page is disappearing
		/// </summary>
		protected override void OnDisappearing()
		{
			// Unsubscribe failures are logged and swallowed so leaving the page never throws.
			try
			{
				// put logic here which should run immediately after
				// the page has been closed
				base.OnDisappearing();

				// cancel the subscription
				MessagingCenter.Unsubscribe<VVMessages>( this, VVMEvents.FieldValidationError.ToString() );
				MessagingCenter.Unsubscribe<VVMessages>( this, VVMEvents.OperationComplete.ToString() );
			}
			catch( Exception err )
			{
				PAClientShared.EH.StdLogException( log, err );
			}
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

		/// <summary>
		/// On before send checks to see if we need to show a popup animation
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="args">event bits</param>
		public void OnBeforeSend( object sender, EventArgs args )
		{
			// typed view model
			ViewModels.CreateInviteViewModel model = (ViewModels.CreateInviteViewModel)this.BindingContext;

			// do we need to do a popup?
			if( !model.CanSendInvite( false ) == true )
				return;			// nope not valid

			// show the busy popup
			LoadingPopupPage showLC = new LoadingPopupPage();

			// Only the popup is shown here; the send itself is left to the view model, and the
			// popup is removed in OnCreateInviteComplete.
			this.Navigation.PushPopupAsync( showLC, true );
		}

		/// <summary>
		/// Create invite has completed
		/// </summary>
		public void OnCreateInviteComplete( VVMessages obj )
		{
			// off to the pending ones (but we need to be in sequence)
			// because the popup dialog may still be present
			// spawn a task to do this so the UI thread proceeds first
			// which removes the popup dialog

			// if the invite could still be sent, it has not gone out yet,
			// so we stop and just leave it
			if( m_model.CanSendInvite( false ) == true )
				return;

			// Queuing through a task lets the current UI work finish before the popup, this modal
			// and the new page are swapped, keeping them in sequence.
			Task.Factory.StartNew( () =>
			{
				// put it on the main thread
				Device.BeginInvokeOnMainThread( () =>
				{
					// do we have a popup dialog?
					if( PopupNavigation.PopupStack.Count > 0 )
						PopupNavigation.PopAsync( true );

					// pop this page off the stack
					// do we have a modal dialog up, dismiss it now
					if( this.Navigation.ModalStack.Count > 0 )
						this.Navigation.PopModalAsync();

					// pop to the pending invites page (the app's navigation: this page's is cut off once popped)
					Application.Current.MainPage.Navigation.PushModalAsync( new PendingInvites( m_appID ) );
				} );
			} );
		}

		private static PAClientShared.IPALog m_log;

		private ViewModels.CreateInviteViewModel m_model;

		private string m_appID;
	}
}
