// Stand-in for ZXing.Net.Mobile.Forms' ZXingScannerView (not served): there is no camera, so while it
// scans, the view shows a field for the code the camera would see; completing it (the phone's type and
// enter commands) reads that code, which OnScanResult gets while the view is analysing.
using System.Text;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerView : ContentView
    {
        public static readonly BindableProperty IsScanningProperty = BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false,
            propertyChanged: (bindable, oldValue, newValue) => ((ZXingScannerView)bindable)._camera.IsVisible = (bool)newValue);

        public static readonly BindableProperty IsAnalyzingProperty = BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);

        readonly Entry _camera = new Entry { Placeholder = "camera: type the code it sees", IsVisible = false };

        public ZXingScannerView()
        {
            _camera.Completed += (sender, e) =>
            {
                var code = _camera.Text;
                _camera.Text = string.Empty;
                if (IsScanning && IsAnalyzing && !string.IsNullOrEmpty(code))
                {
                    OnScanResult?.Invoke(new Result(code, Encoding.UTF8.GetBytes(code), null, BarcodeFormat.QR_CODE));
                }
            };
            Content = _camera;
        }

        public bool IsScanning
        {
            get => (bool)GetValue(IsScanningProperty);
            set => SetValue(IsScanningProperty, value);
        }

        public bool IsAnalyzing
        {
            get => (bool)GetValue(IsAnalyzingProperty);
            set => SetValue(IsAnalyzingProperty, value);
        }

        public event ScanResultDelegate OnScanResult;
    }
}
