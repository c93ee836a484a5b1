// Stand-in for the Android OS side of an app's process: it creates the app's [Application] class, starts
// activities from intents (the one marked MainLauncher first) and keeps their back stack, the open
// dialogs and menus. The phone stand-in hosts it: it sets Post (its UI thread) and Log (its own lines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public static partial class ActivityThread
    {
        static readonly List<Activity> Stack = new List<Activity>();
        static Func<IMenuItem, bool> menuSelected;

        /// <summary>
        /// Runs work on the UI thread, after the work already queued there.
        /// </summary>
        public static Action<Action> Post { get; set; } = action => action();

        /// <summary>
        /// What the phone itself shows: intents handed to other apps, calendar inserts.
        /// </summary>
        public static Action<string> Log { get; set; } = line => { };

        public static Assembly App { get; private set; }

        public static string DataFolder { get; private set; }

        public static Application Application { get; private set; }

        public static Activity TopActivity => Stack.LastOrDefault();

        public static IReadOnlyList<Activity> Activities => Stack;

        internal static List<Dialog> Dialogs { get; } = new List<Dialog>();

        internal static Menu OpenMenu { get; private set; }

        internal static Thread UiThread { get; private set; }

        /// <summary>
        /// Starts the app as Android does: its [Application] class (or a plain Application), then the
        /// activity marked MainLauncher (launching may add to its intent). Call on the UI thread.
        /// </summary>
        public static void Start(Assembly app, string dataFolder, Action<Intent> launching = null)
        {
            App = app;
            UiThread = Thread.CurrentThread;
            DataFolder = Directory.CreateDirectory(dataFolder).FullName;
            var types = app.GetTypes();
            var applicationType = types.FirstOrDefault(type => typeof(Application).IsAssignableFrom(type) && type.IsDefined(typeof(ApplicationAttribute), false)) ?? typeof(Application);
            Application = (Application)(applicationType.GetConstructor(Type.EmptyTypes) != null
                ? Activator.CreateInstance(applicationType)
                : Activator.CreateInstance(applicationType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null));
            Application.OnCreate();
            var launcher = types.FirstOrDefault(type => type.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true)
                ?? throw new InvalidOperationException(app.GetName().Name + " has no activity marked MainLauncher");
            var intent = new Intent(Application, launcher) { Action = Intent.ActionMain };
            launching?.Invoke(intent);
            StartActivity(intent);
        }

        /// <summary>
        /// The Back key: it closes an open menu or the front dialog, else goes to the top activity.
        /// </summary>
        public static void Back()
        {
            if (OpenMenu != null)
                OpenMenu = null;
            else if (Dialogs.Count > 0)
                Dialogs[Dialogs.Count - 1].Cancel();
            else
                TopActivity?.OnBackPressed();
        }

        /// <summary>
        /// An activity of the app is started on the UI thread; an intent for another app goes to the log.
        /// </summary>
        internal static void StartActivity(Intent intent)
        {
            if (intent.Component == null)
                Log(intent.ToString());
            else
                Post(() => Launch(intent));
        }

        internal static void Finish(Activity activity) => Post(() =>
        {
            if (!Stack.Contains(activity))
                return;
            var top = activity == TopActivity;
            if (top)
                activity.MoveTo(3);
            Stack.Remove(activity);
            if (top)
                TopActivity?.MoveTo(4);
            activity.MoveTo(0);
        });

        internal static bool ShowMenu(Menu menu, Func<IMenuItem, bool> selected)
        {
            if (menu.Items.Count == 0)
                return false;
            OpenMenu = menu;
            menuSelected = selected;
            return true;
        }

        internal static void SelectMenuItem(IMenuItem item)
        {
            OpenMenu = null;
            menuSelected(item);
        }

        /// <summary>
        /// The new activity comes to the front; the one it covers pauses and stops, and leaves the
        /// stack if it is a NoHistory activity.
        /// </summary>
        static void Launch(Intent intent)
        {
            var covered = TopActivity;
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            activity.Title = Info(intent.Component)?.Label ?? Application.GetType().GetCustomAttribute<ApplicationAttribute>(false)?.Label;
            covered?.MoveTo(3);
            Stack.Add(activity);
            activity.MoveTo(4);
            if (covered == null || !Stack.Contains(covered))
                return;
            covered.MoveTo(2);
            if (Info(covered.GetType())?.NoHistory == true)
            {
                Stack.Remove(covered);
                covered.MoveTo(0);
            }
        }

        static ActivityAttribute Info(Type type) => type.GetCustomAttribute<ActivityAttribute>(false);
    }
}
