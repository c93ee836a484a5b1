using Android.App;
using MobileClient.Core;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Resco.Controls;
using MobileClient.Data;
using MobileClient.Providers;

namespace MobileClient.Android
{
	public delegate void SearchRequest(object sender, SearchArgs searchArgument);
	public delegate void SearchResetRequest(object sender);
}
