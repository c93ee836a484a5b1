/*
 * Modal page for requesting a new account. On appearing it focuses the name entry, and submitting
 * shows a long platform alert before closing.
 */
using System;
using PAClientShared;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RequestNewAccount : ContentPage
    {
        static IPALog m_log;
        /// <summary>
        /// The logger is created on first access and cached in the static field for every later
        /// call.
        /// </summary>
        static private IPALog log { get { return m_log = m_log ?? Logging.GetClassLogger(""); } }

        public RequestNewAccount()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus comes after the base call so the entry is ready for typing as soon as the page
            // shows.
            EntryName.Focus();
        }

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        void OnSubmit(object sender, EventArgs args)
        {
            // IMessage is resolved per call from DependencyService, so each platform supplies its
            // own alert implementation.
            DependencyService.Get<IMessage>().LongAlert("Your message has been sent");
            Navigation.PopModalAsync();
        }
    }
}
