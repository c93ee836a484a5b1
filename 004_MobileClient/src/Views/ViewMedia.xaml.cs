/*
 * Plays a media file given as a Uri. The constructor passes the Uri to the bound
 * ViewMediaViewModel both as an object and as its absolute-URI string. The Media view's height
 * follows the page's height on each layout. Back closes the modal page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileClient.ViewModels;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions;

namespace MobileClient.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class ViewMedia : ContentPage
	{
        private IPlaybackController PlaybackController => CrossMediaManager.Current.PlaybackController;

        /// <summary>
        /// mediaFile must be non-null and absolute, because AbsoluteUri is read from it and throws
        /// for a relative Uri.
        /// </summary>
        public ViewMedia(Uri mediaFile)
		{
			InitializeComponent ();
            
            (BindingContext as ViewMediaViewModel).MediaFilePath = mediaFile;

            (BindingContext as ViewMediaViewModel).MediaFileStr = mediaFile.AbsoluteUri;
		}

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // This runs on every size allocation, rotation included, so the media view keeps
            // filling the page's full height.
            Media.HeightRequest = this.Height;
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        #region event handlers

        void OnBack(object sender, EventArgs args)
        {
            Navigation.PopModalAsync();
        }

        void PlayClicked(object sender, EventArgs e)
        {
        }

        void PauseClicked(object sender, EventArgs e)
        {
        }

        void StopClicked(object sender, EventArgs e)
        {
        }

        #endregion
    }
}
