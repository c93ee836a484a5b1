/*
 * Declares the search delegates and the application class, which Android creates before other
 * components. The class then publishes static handles for later use, and those properties stay
 * null or false until OnCreate runs.
 */
using System;
using System.Threading.Tasks;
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

	/// <summary>
	/// The app's process: it keeps the application, the main thread's task scheduler and whether
	/// the screen is a tablet's (at least 600 dp on its shorter side).
	/// </summary>
	[Application(Label = "Mobile Pro 2018", Icon = "@drawable/icon_telsabex")]
	public class AndroidApplication : Application
	{
		public AndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		public static Application ApplicationInstance { get; private set; }

		public static TaskScheduler MainTaskScheduler { get; private set; }

		public static bool IsTabletMode { get; private set; }

		public override void OnCreate()
		{
			base.OnCreate();
			ApplicationInstance = this;
			// OnCreate runs on the main thread, so work scheduled on this scheduler runs on the UI
			// thread.
			MainTaskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
			var metrics = Resources.DisplayMetrics;
			// Example: 1080x1920 pixels at density 3 gives 1080 / 3 = 360 dp, which is below 600,
			// so this is not tablet mode.
			IsTabletMode = Math.Min(metrics.WidthPixels, metrics.HeightPixels) / metrics.Density >= 600;
		}
	}
}
