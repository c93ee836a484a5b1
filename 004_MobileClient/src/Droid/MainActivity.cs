/*
 * Main launcher activity. It configures Xamarin.Forms and registers the Android platform handler
 * with the shared client. It then builds the App and, only while no current host exists, starts
 * the client in a background task before loading the app. Most lifecycle overrides just log under
 * a shared tag and call the base. OnStart and OnStop also record foreground and background state
 * in the platform handler, and OnRequestPermissionsResult forwards results to the permission
 * plugins and broadcasts a message. The system clipboard manager is exposed as a static property
 * for the platform handler.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Gms.Common;
using MobileClient;
using PAClientShared;
using DroidShared;
using AzureCommsCommon;
using AzureCommsDroid.net.azurewebsites.sollaza;
using MessagesPCL;

namespace MobileClient.Droid
{
	/// <summary>
	/// Handling screen size and orientation changes here means rotation does not recreate the
	/// activity, so OnCreate and its startup task do not rerun. SingleInstance launch mode delivers
	/// a new launch to the existing activity through OnNewIntent instead of creating another one.
	/// </summary>
	[Activity (Label = "Circle from fendador", 
	           Icon = "@drawable/icon", 
	           Theme = "@style/MyTheme",
            ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
            LaunchMode = LaunchMode.SingleInstance,
	           MainLauncher = true)]
    
	public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
	{
        public const string TAG = "MainActivity";
        private static IPALog m_log = null;
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                {
                    m_log = Logging.GetClassLogger("");
                }
                return m_log;
            }
        }
        /// <summary>
        /// Prefix for every lifecycle log line, so they can be filtered together.
        /// </summary>
        public static String ACTIV_LIFECYCLE_TAG = "MainActivity-LifecycleX";

        /// <summary>
        /// Set in OnCreate and read by DroidPlatformSpecificHandler.CopyToClipboard.
        /// </summary>
        public static global::Android.Content.ClipboardManager AndroidClipboardManager { get; private set; }

		protected override void OnCreate(Bundle bundle)
		{
            // This fresh DroidLogging instance hides the static log for all of OnCreate and later
            // becomes Logging.AppLogger, so the startup task logs through it as well.
            IPALog log = new DroidLogging();

            try
            {
                log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);

                // These layouts are set before base.OnCreate so the Forms activity uses them when
                // it builds its tab bar and toolbar.
                global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
                global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

                // A launch counts as coming from a push notification when the intent has a
                // non-empty "IsPushNotification" extra. The value is not otherwise checked, so
                // "false" also counts.
                var pushedNotification = false;
                if (this.Intent.Extras != null)
                {
                    var bPushedNotification = this.Intent.Extras.GetString("IsPushNotification");
                    if (!string.IsNullOrEmpty(bPushedNotification))
                    {
                        pushedNotification = true;
                    }

                    // Logs every non-empty extra at debug level; GetString returns null for values
                    // that are not strings, so those are skipped.
                    foreach (var key in this.Intent.Extras.KeySet())
                    {
                        if (key != null)
                        {
                            var value = this.Intent.Extras.GetString(key);
                            if (!string.IsNullOrEmpty(value))
                            {
                                log.DebugFormat("Key: {0} Value: {1}", key, value);
                            }
                        }
                    }
                }

                base.OnCreate(bundle);
                // Finishes the activity when Play Services is missing and the error cannot be
                // resolved by the user.
                IsPlayServicesAvailable();
                // Forms.Init comes before the renderer initializers and LoadApplication, which
                // depend on Forms being set up.
                global::Xamarin.Forms.Forms.Init(this, bundle);

                global::ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init();
                ZXing.Net.Mobile.Forms.Android.Platform.Init();
                Plugin.MediaManager.Forms.Android.VideoViewRenderer.Init();
                MainActivity.AndroidClipboardManager = (global::Android.Content.ClipboardManager)this.GetSystemService(Context.ClipboardService);
                Logging.AppLogger = log;

                // The handler is registered and initialised with this activity before App is
                // created and before the startup task runs.
                DroidPlatformSpecificHandler dps = new DroidPlatformSpecificHandler();
                ClientShared.Instance.PlatformSpecificHandler = dps;
                ClientShared.Instance.PlatformSpecificHandler.InitPlatformSpecificHandler(this);

                // App subscribes to the startup events, so it is made before the startup task can raise them.
                var app = new App(pushedNotification);

                // The client is started only while App.CurrentHost is null.
                if (App.CurrentHost == null)
                {
                    // Runs off the UI thread, and LoadApplication below does not wait for it, so
                    // the UI can appear before settings are loaded and startup finishes. BuildNo
                    // stays 0 until the end of this task.
                    System.Threading.Tasks.Task.Factory.StartNew(() =>
                    {
                        FendaDorConfig.LoadSettings();
                        // The log level can be applied only after LoadSettings has read the
                        // configuration.
                        log.SetLevel(FendaDorConfig.Settings.PaConfiguredLogLevel);

                        CircleSupport cs = new CircleSupport();
                        CircleSupportIProxy csp = new CircleSupportIProxy(cs);

                        ClientShared.Bootstrap();
                        ClientShared.Instance.StartUp(typeof(AzureCommsCommon.AzureFileTransferAndTopicSub), typeof(AzureCommsCommon.AzureFileTransferAndTopicSub), csp, typeof(DroidProtectData), typeof(DroidDeviceSpecific));
                        ClientShared.Instance.UdpSenderSingleton.ProcessSetting();

                        var context = this.ApplicationContext;
                        var info = context.PackageManager.GetPackageInfo(context.PackageName, 0);

                        // The package's version code becomes the build number reported by
                        // GetBuildNumber.
                        dps.BuildNo = info.VersionCode;
                    });
                }

                LoadApplication(app);
            }
            catch (Exception e)
            {
                // Any failure in OnCreate, including in LoadApplication, is only logged, and the
                // activity stays as far as it got.
                EH.StdLogException(log, e);
            }
        }

        protected override void OnStart()
        {
            try
            {
                log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
                base.OnStart();
                // Visibility is tracked with OnStart and OnStop rather than OnResume and OnPause.
                // This relies on OnCreate having set PlatformSpecificHandler; otherwise the
                // exception is logged.
                ClientShared.Instance.PlatformSpecificHandler.SetCurrentState(ApplicationState.FOREGROUND);

                // Logs the intent's non-empty string extras again, here at info level.
                if (this.Intent.Extras != null)
                {
                    foreach (var key in this.Intent.Extras.KeySet())
                    {
                        if (key != null)
                        {
                            var value = this.Intent.Extras.GetString(key);
                            if (!string.IsNullOrEmpty(value))
                            {
                                log.InfoFormat("Key: {0} Value: {1}", key, value);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EH.StdLogException(log, e);
            }
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnPostCreate(savedInstanceState);
        }

        /// <summary>
        /// Forwards the result to both permission plugins, then broadcasts PermissionGranted
        /// carrying the first permission name without checking grantResults or requestCode, so
        /// subscribers must check the grant themselves. An empty permissions array, as on a
        /// cancelled request, broadcasts nothing.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            global::Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (permissions.Length == 0)
            {
                return;
            }

            // The message carries the first permission name only; any further entries in the array
            // are not sent.
            MobileClient.Messages.VVMessages m = new MobileClient.Messages.VVMessages();
            m.String1 = permissions[0];
            global::Xamarin.Forms.MessagingCenter.Send(m, MobileClient.Messages.VVMEvents.PermissionGranted.ToString());
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnNewIntent(Intent intent)
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnNewIntent(intent);
        }

        protected override void OnPause()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnPause();
        }

        protected override void OnResume()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnResume();
            // Registers the crash reporter on every resume rather than once at creation, so it
            // runs each time the activity returns to the front.
            HockeyApp.Android.CrashManager.Register(this, "<HOCKEYAPP_APP_ID>");
        }

        protected override void OnPostResume()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnPostResume();
        }

        protected override void OnRestart()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnRestart();
        }

        protected override void OnRestoreInstanceState(Bundle savedInstanceState)
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnRestoreInstanceState(savedInstanceState);
        }

        protected override void OnResumeFragments()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnResumeFragments();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnSaveInstanceState(outState);
        }

        protected override void OnStop()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnStop();
            // Marks the app as background after the base stop, pairing with the foreground mark in
            // OnStart.
            ClientShared.Instance.PlatformSpecificHandler.SetCurrentState(ApplicationState.BACKGROUND);
        }

        protected override void JavaFinalize()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.JavaFinalize();
        }

        protected override void OnDestroy()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnDestroy();
        }

        protected override void OnUserLeaveHint()
        {
            log.InfoFormat(ACTIV_LIFECYCLE_TAG + " - " + new System.Diagnostics.StackFrame().GetMethod().Name);
            base.OnUserLeaveHint();
        }

        /// <summary>
        /// Returns true only when Play Services reports success. A user-resolvable error reads its
        /// error text and returns false with the activity still running; any other error finishes
        /// the activity and returns false.
        /// </summary>
        public bool IsPlayServicesAvailable()
        {
            string msg = "";
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
                {
                    msg = GoogleApiAvailability.Instance.GetErrorString(resultCode);
                }
                else
                {
                    msg = "This device is not supported";
                    Finish();
                }
                return false;
            }
            msg = "Google Play Services is available.";
            return true;

        }
    }
}
