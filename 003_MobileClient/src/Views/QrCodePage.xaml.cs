/*
 * Shows a QR code image that is either generated from a URL by a platform generator resolved
 * through DependencyService, or read from a stream factory the caller passes in; tapping the image
 * raises Tapped.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MobileClient.Platforms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileClient.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrCodePage : ContentPage
    {
        private readonly Uri _url;

        public QrCodePage(Uri url)
        {
            InitializeComponent();
            _url = url;
            // The image source calls the generator only when it loads, reading _url, which is
            // assigned just above.
            QrCode.Source = new StreamImageSource { Stream = GetQrCodeStreamAsync };
        }

        public event EventHandler Tapped;

        /// <summary>
        /// Leaves _url null; the caller's delegate supplies the image stream instead.
        /// </summary>
        public QrCodePage(Func<CancellationToken, Task<Stream>> source)
        {
            InitializeComponent();
            QrCode.Source = new StreamImageSource { Stream = source };
        }

        private async Task<Stream> GetQrCodeStreamAsync(CancellationToken cancellationToken)
        {
            var gen = DependencyService.Get<IQrCodeGenerator>();

            var width = 400;
            var height = 400;

            // Asks for a fixed 400 by 400 image.
            return await gen.GetQrCodeAsync(_url, width, height);
        }

        private void TapGestureRecognizer_OnTapped(object sender, EventArgs e)
        {
            Tapped?.Invoke(this, EventArgs.Empty);
        }
    }
}
