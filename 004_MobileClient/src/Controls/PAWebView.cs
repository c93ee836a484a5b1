using Xamarin.Forms;

namespace MobileClient.Controls
{
    /// <summary>
    /// A web view that shows the page or file at Uri.
    /// </summary>
    public class PAWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string), typeof(PAWebView),
            propertyChanged: (bindable, oldValue, newValue) => ((PAWebView)bindable).Source = new UrlWebViewSource { Url = (string)newValue });

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
