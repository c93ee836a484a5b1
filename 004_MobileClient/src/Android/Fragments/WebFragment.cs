/*
 * Shows a web page by loading the controller's Url into the WebView of the webview layout when the
 * fragment's view is created.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MobileClient.Android.Fragments.Primitives;
using MobileClient.Core;
using MobileClient.Core.Controllers;

namespace MobileClient.Android.Fragments
{
  public class WebFragment : MControllerFragment<WebController>
  {
    public override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
    }

    public override View OnCreateViewOverride(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
      var content = inflater.Inflate(Resource.Layout.webview, container, false);

      var web = content.FindViewById<global::Android.Webkit.WebView>(Resource.Id.webView);
      // The address is loaded once, here; this fragment does not react to later changes of Url.
      web.LoadUrl(Controller.Url.ToString());

      return content;
    }
  }
}
