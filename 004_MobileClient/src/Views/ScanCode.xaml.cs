using System;
using ZXing.Net.Mobile.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanCode : ContentPage
    {
        public ScanCode()
        {
            InitializeComponent ();
        }
        
        void OnBack(object sender, EventArgs args)
        {
	        scanner.IsAnalyzing = false;
			Navigation.PopModalAsync();
		}

        /// <summary>
        /// Stop scanning and analysis before popping, so further reads cannot queue another
        /// PopModalAsync for this modal page. The scanner calls this on a thread of its own, so the
        /// pop runs on the main thread.
        /// </summary>
        void OnScanResult(ZXing.Result result) {
	        scanner.IsScanning = false;
	        scanner.IsAnalyzing = false;
			Device.BeginInvokeOnMainThread(() => Navigation.PopModalAsync());
		}
    }
}
