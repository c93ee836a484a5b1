/*
 * Runs the settings screen, reacting to menu-selection messages broadcast through MessagingCenter
 * with VVMessages. The page listens only between OnAppearing and OnDisappearing, so selections
 * reach it only while it is visible. Each handled message clears the selection in both lists, then
 * opens the page matching its String1 key as a modal. The app id from the constructor goes to the
 * profile and feedback pages.
 */
using System;
using MobileClient.Messages;
using MobileClient.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using PAClientShared;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SettingsPage : ContentPage
	{
        /// <summary>
        /// Set once in the constructor and passed on unchanged to MyProfile and GiveFeedbackPage.
        /// </summary>
        string m_appId;

        #region private variables

        static IPALog m_log;
        /// <summary>
        /// Created on first access and then reused; the backing field is static, so every
        /// SettingsPage shares one logger.
        /// </summary>
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");

                return m_log;
            }
        }

        #endregion
        public SettingsPage (string appId)
        {
            // Set the AppId
            m_appId = appId;
            
            InitializeComponent ();
		}

        #region event handlers

        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            // The unsubscribe in OnDisappearing keeps this page from handling menu messages while
            // it is off screen.
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.MenuSelected.ToString(), OnMenuSelected);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<VVMessages>(this, VVMEvents.MenuSelected.ToString());
        }

        private void OnMenuSelected(VVMessages obj)
        {
            // Clearing both lists lets the same row be tapped again later and still raise a fresh
            // selection.
            Settings.SelectedItem = null;
            Support.SelectedItem = null;
            
            // A String1 that matches none of the four keys is ignored. The modal pushes are
            // started but not awaited.
            switch (obj.String1)
            {
                case "EDITPROFILE":
                    Navigation.PushModalAsync(new MyProfile(m_appId));
                    break;
                case "MYNOTIFICATIONS":
                    Navigation.PushModalAsync(new MyNotifications());
                    break;
                case "TROUBLESHOOTING":
                    Navigation.PushModalAsync(new Troubleshooting());
                    break;
                case "GIVEFEEDBACK":
                    Navigation.PushModalAsync(new GiveFeedbackPage(m_appId));
                    break;
            }
        }
        #endregion
    }
}
