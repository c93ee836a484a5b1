/*
 * Shows decrypt progress while a file is made ready. A caller pushes the popup, awaits
 * PopupLoadingTask until OnAppearing has run, then sets the label text and progress values and
 * polls IsCancelled, which the Cancel button sets to true. Nothing here resets that flag, and the
 * appearance task completes only once per instance, so each load needs a new popup.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FileLoadingPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Completed in OnAppearing, so PopupLoadingTask ends once the popup has first appeared.
        /// </summary>
        TaskCompletionSource<bool> fileloadingAppearedTaskCompletionSource = new TaskCompletionSource<bool>();
        /// <summary>
        /// Set by Cancel_Clicked and read by the owning page. It is a plain field, not a token, so
        /// a change to it wakes nothing and only shows up when someone polls it.
        /// </summary>
        bool cancelled;

        public FileLoadingPopupPage()
        {
            InitializeComponent();
        }

        public Task PopupLoadingTask { get { return fileloadingAppearedTaskCompletionSource.Task; } }
        public bool IsCancelled { get { return cancelled;  } set { cancelled = value; } }

        private void Cancel_Clicked(object sender, EventArgs e)
        {
            IsCancelled = true;
        }

        public void SetProgressText(string text)
        {
            ProgressText.Text = text;
        }

        public void SetProgressTypeText(string text)
        {
            ProgressTextType.Text = text;
        }

        /// <summary>
        /// Animates the bar linearly to the given value over 250 ms. The method is async void, so
        /// callers cannot wait for the animation to finish.
        /// </summary>
        public async void SetProgress(double progress)
        {
            await Progress.ProgressTo(progress, 250, Easing.Linear);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Awaiting PopupLoadingTask just marks that OnAppearing has run.
            fileloadingAppearedTaskCompletionSource.TrySetResult(true);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
