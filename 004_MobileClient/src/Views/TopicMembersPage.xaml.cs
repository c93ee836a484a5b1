/*
 * Lists a topic's members and opens a member's profile as a modal page when one is selected. A
 * two-second guard stops repeated selections from acting twice. The member list is disabled while
 * the profile is pushed, and OnAppearing turns it back on. The menu button opens
 * threedotMenuPopup, and adding a member hands this page's view model to AddTopicMember.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using PAClientShared;

using MobileClient.ViewModels;

using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TopicMembersPage : ContentPage
    {
        static IPALog m_log;
        /// <summary>
        /// Static logger, created on first use and shared by every instance of the page.
        /// </summary>
        static IPALog log { get { if (m_log == null) m_log = Logging.GetClassLogger(""); return m_log; } }
        /// <summary>
        /// Tick count of the last accepted selection. Starting at zero lets the first selection
        /// through.
        /// </summary>
        private long LastButtonClickTime = 0;

        public TopicMembersPage()
        {
            InitializeComponent();
        }

        //
        // Show the profile of the selected member.
        //
        public void OnSelectedItem(Object sender, SelectedItemChangedEventArgs e)
        {
            long diff = DateTime.Now.Ticks - LastButtonClickTime;

            // DateTime ticks are 100 ns, so 20 * 1000 * 1000 ticks is 2 seconds. A selection 1.5 s
            // after the last accepted one (15,000,000 ticks) is ignored.
            if (diff < 20 * 1000 * 1000)
                return;

            // The time is stamped before the selection is cleared below, so any handler call
            // raised by that clearing falls inside the window and returns early.
            LastButtonClickTime = DateTime.Now.Ticks;

            try
            {
                // get value from bound item (i.e. BindingContext).
                TopicMember mi = e.SelectedItem as TopicMember;
                if (mi == null)
                    return;

                // Disable the list to prevent any other controls being pressed.
                MembersList.IsEnabled = false;

                string profileID = mi.MasterProfileID;

                // Reset the item selected.
                MembersList.SelectedItem = null;

                // Transfer to viewing the profile.
                this.Navigation.PushModalAsync(new ViewProfile(profileID));
            }

            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Enable the member list.
            MembersList.IsEnabled = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        //
        // Handle the 3 dot menu selection.
        //
        async void OnMenu(object sender, EventArgs args)
        {
            var popup = new threedotMenuPopup();
            await this.Navigation.PushPopupAsync(popup);
        }

        //
        // Add member.
        //
        public void OnAddMember(object sender, EventArgs args)
        {
            // The new-member page gets the current host's AppID and this page's view model, which
            // is null if BindingContext is of another type.
            this.Navigation.PushModalAsync(new AddTopicMember(App.CurrentHost.AppID, this.BindingContext as TopicMembersPageViewModel));
        }
    }
}
