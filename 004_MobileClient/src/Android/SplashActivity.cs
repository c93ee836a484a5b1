/*
 * Startup activity marked as the launcher. NoHistory keeps it off the back stack. It shows a
 * splash image, sets compatibility flags on a thread-pool thread and then starts MainActivity.
 * AndroidActionHandler checks for this activity type when it shows a dialog and finishes it once
 * the dialog is dismissed.
 */
using MobileClient.Android.Activities;
using MobileClient.Android.Activities.Primitives;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using MobileClient.Core;
using MobileClient.Android.Managers;
using System.Threading;
using System;

namespace MobileClient.Android
{
	[Activity(Label = "Mobile Pro 2018", MainLauncher = true, Icon = "@drawable/icon_telsabex", Theme = "@style/NoActionBar", NoHistory = true)]
	public class SplashActivity : BaseActivity
	{
		protected override void OnCreate(Bundle bundle)
		{
            try
            {
                // CurrentActivity is set before base.OnCreate, so code that runs during creation
                // already finds this activity there.
                AndroidSystemManager.CurrentActivity = this;
                base.OnCreate(bundle);
                SetContentView(Resource.Layout.fragment_detail);

                // Phones are locked to portrait; tablets keep whichever orientation the device
                // reports.
                if (!AndroidApplication.IsTabletMode)
                    RequestedOrientation = ScreenOrientation.Portrait;

                ImageView imageView = FindViewById<ImageView>(Resource.Id.fieldValue);
                // Phones always get the same image. Tablets choose a landscape or portrait image
                // from the current configuration.
                if (!AndroidApplication.IsTabletMode)
                {
                    imageView.SetImageResource(Resource.Drawable.splashscreen_preformer);
                }
                else if (Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape)
                {
                    imageView.SetImageResource(Resource.Drawable.splashscreen_telsabex_landscape);
                }
                else
                {
                    imageView.SetImageResource(Resource.Drawable.splashscreen_telsabex_portrait);
                }

                // The compatibility flags are assigned before StartActivity in the same work item,
                // so they are already set when MainActivity is requested. Exceptions here and in
                // OnCreate are caught and dropped.
                System.Threading.ThreadPool.QueueUserWorkItem(o => { 
                     try
                     {
                        CompatibilitySettings.DisableAutoHideBlockingTask = true;
                        CompatibilitySettings.AlwaysShowAppOverview = true;
                        CompatibilitySettings.UseInternalMap = false;

                         // Start our main activity
                         Intent intent = new Intent(this, typeof(MainActivity));
                         StartActivity(intent);
                     }
                     catch (Exception ex)
                     {
                     }
                });
            }
            catch (System.Exception ex) { }
		}
	}
}
