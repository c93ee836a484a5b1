using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using MobileClient.ViewModels;

namespace MobileClient.Views
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class Devices : ContentPage
	{
		/// <summary>
		/// Initialize this content page
		/// </summary>
		public Devices( string appId )
		{
			// InitializeComponent must run before the cast, because the XAML supplies the
			// DevicesViewModel as BindingContext.
			InitializeComponent();
			m_appID = appId;
			( (DevicesViewModel)this.BindingContext ).AppID = appId;
		}

		/// <summary>
		/// Revoke a device
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="args">event bits</param>
		private void RevokeDevice( object sender, EventArgs args )
		{
			// The key comes from the button's CommandParameter; a null or empty key revokes
			// nothing.
			Button btn = sender as Button;
			string key = btn.CommandParameter as string;

			if( String.IsNullOrEmpty( key ) == false )
			{
				DevicesViewModel model = (DevicesViewModel)this.BindingContext;
				model.RevokeDevice( key );
			}
		}

		/// <summary>
		/// To the device invite page
		/// </summary>
		/// <param name="sender">sender object</param>
		/// <param name="args">event bits</param>
		private void OnAddDevice( object sender, EventArgs args )
		{
			// Kept in m_appID so the device invite targets the same app as this list.
			this.Navigation.PushModalAsync( new CreateDeviceInvite( this.m_appID ) );
		}

		private string m_appID;
	}
}
