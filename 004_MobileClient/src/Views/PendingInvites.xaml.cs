/*
 * Shows pending invites for one app id, which the constructor passes to PendingInvitesViewModel
 * once InitializeComponent has set the binding context.
 */
using System;


using Xamarin.Forms;
using MobileClient.ViewModels;
using Xamarin.Forms.Xaml;
using PAClientShared;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PendingInvites : ContentPage
	{
        string m_appID = null;
		public PendingInvites (string appID)
		{
            m_appID = appID;
			InitializeComponent ();
            ((PendingInvitesViewModel)BindingContext).AppID = m_appID;
		}

        void OnBack(object sender, System.EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        private void ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            PendingInvite item = e.SelectedItem as PendingInvite;
            if (item == null) { return; }
            // Clearing the selection removes the highlight and lets the same invite be tapped
            // again; the handler then fires again with null and returns early.
            lvPendingInvites.SelectedItem = null;
        }
    }
}
