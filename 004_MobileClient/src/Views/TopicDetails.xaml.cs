/*
 * Shows one topic and its member list. The view model created by the XAML receives the topic id.
 * Tapping a member opens that member's profile as a modal. The Edit button opens the topic editor
 * and stays disabled until this page appears again.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileClient.Messages;
using MobileClient.ViewModels;
using System;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TopicDetails : ContentPage
	{
        #region private variables

        TopicItem m_channel;

        #endregion

        public TopicDetails (TopicItem ti)
		{
			InitializeComponent ();
            // The BindingContext is expected to be a TopicDetailsViewModel set by
            // InitializeComponent, so the id can only be assigned after that call.
            m_channel = ti;

            (BindingContext as TopicDetailsViewModel).TopicID = m_channel.TopicID;
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Turns Edit back on after OnEdit turned it off, once the editor has closed and this
            // page shows again.
            bnEdit.IsEnabled = true;
        }

        #region event handlers

        public void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        public void OnSelectedItem(object sender, SelectedItemChangedEventArgs e)
        {
            TopicMember tm = e.SelectedItem as TopicMember;
            // Clearing the selection below raises this event again with a null item, which ends
            // here.
            if (tm == null)
                return;

            // This is important: it allows selection of 2 rows not in a row.
            MembersList.SelectedItem = null;

            Navigation.PushModalAsync(new ViewProfile(tm.MasterProfileID));
        }

        public void OnEdit(object sender, EventArgs args)
        {
            bnEdit.IsEnabled = false;

            EditTopic edit = new EditTopic(m_channel.TopicID);
            Navigation.PushModalAsync(edit);
        }

        #endregion
    }
}
