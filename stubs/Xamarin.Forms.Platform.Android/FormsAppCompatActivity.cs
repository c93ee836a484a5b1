// Stand-in for Xamarin.Forms' Android platform (Xamarin.Forms.Platform.Android, not served): the activity
// that hosts a Forms app, and Forms.Init. Android draws nothing here: LoadApplication hands the app to the
// phone stand-in, which shows its pages; the activity's start, stop and restart reach the app as start,
// sleep and resume, and a link the activity is handed reaches it as an app link.
using System;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.Support.V4.App.FragmentActivity
    {
        Application application;
        bool started;

        /// <summary>
        /// The layouts Forms' tabs and toolbar are made from.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>
        /// Shows the app an activity loads: set by the phone stand-in.
        /// </summary>
        public static Action<Application> Show { get; set; } = application => { };

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Show(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (application == null)
                return;
            if (started)
                application.SendResume();
            else
                application.SendStart();
            started = true;
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            if (intent.Action == Intent.ActionView && intent.Data != null)
                application?.SendOnAppLinkRequestReceived(new Uri(intent.Data.ToString()));
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        /// <summary>
        /// The activity Forms was started in.
        /// </summary>
        public static Context Context { get; private set; }

        public static void Init(Context activity, Bundle bundle) => Context = activity;
    }
}
