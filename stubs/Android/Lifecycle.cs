// Stand-in for more of Mono.Android's Android.App: the rest of an activity's lifecycle (restart, post-create,
// post-resume, saved state, new intents, results, permission results), services started by an intent's
// action, and the OS side of the app going to the background, coming back, being closed and asking the user.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public enum StartCommandFlags
    {
        None = 0,
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.NotSticky;
    }

    public partial class Activity
    {
        bool stopped;

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostResume()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        protected virtual void OnRestoreInstanceState(Bundle savedInstanceState)
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        protected virtual void OnUserLeaveHint()
        {
        }

        /// <summary>
        /// A stopped activity restarts before it starts again; its first start is followed by OnPostCreate.
        /// </summary>
        void Starting()
        {
            if (stopped)
                OnRestart();
            OnStart();
            if (!stopped)
                OnPostCreate(null);
        }

        void Resuming()
        {
            OnResume();
            OnPostResume();
        }

        void Stopping()
        {
            OnSaveInstanceState(new Bundle());
            OnStop();
            stopped = true;
        }

        internal void LeaveByUser() => OnUserLeaveHint();

        internal void NewIntent(Intent intent) => OnNewIntent(intent);
    }

    public static partial class ActivityThread
    {
        static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        static int startId;

        /// <summary>
        /// A dialog of the phone itself (a permission request): its title and buttons; the button
        /// chosen, or null. Set by the phone stand-in; with none set, nothing is chosen.
        /// </summary>
        public static Func<string, string[], Task<string>> AskUser { get; set; } = (title, buttons) => Task.FromResult<string>(null);

        /// <summary>
        /// The user leaves the app (Home): the activity in front hears of it, pauses and stops.
        /// </summary>
        public static void Sleep()
        {
            TopActivity?.LeaveByUser();
            TopActivity?.MoveTo(2);
        }

        /// <summary>
        /// The user comes back to the app: the activity in front restarts, starts and resumes.
        /// </summary>
        public static void Resume() => TopActivity?.MoveTo(4);

        /// <summary>
        /// The app is closed: its activities pause, stop and are destroyed, the front one first.
        /// </summary>
        public static void Quit()
        {
            foreach (var activity in Stack.AsEnumerable().Reverse().ToList())
            {
                activity.MoveTo(0);
                Stack.Remove(activity);
            }
        }

        /// <summary>
        /// An intent for the activity in front (a link it handles): it pauses, gets the intent and
        /// resumes, coming to the front if it was in the background.
        /// </summary>
        public static void NewIntent(Intent intent)
        {
            var activity = TopActivity ?? throw new InvalidOperationException("the app is not running");
            activity.MoveTo(3);
            activity.NewIntent(intent);
            activity.MoveTo(4);
        }

        /// <summary>
        /// Starts the app's service whose intent filter takes the intent's action, on the UI thread:
        /// created once, then handed each intent.
        /// </summary>
        internal static void StartService(Intent intent) => Post(() =>
        {
            var type = App.GetTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && t.IsDefined(typeof(ServiceAttribute), false)
                && t.GetCustomAttributes<IntentFilterAttribute>(false).Any(filter => filter.Actions.Contains(intent.Action)));
            if (type == null)
            {
                Log("no service for " + intent.Action);
                return;
            }

            if (!Services.TryGetValue(type, out var service))
            {
                Services[type] = service = (Service)Activator.CreateInstance(type);
                service.OnCreate();
            }

            service.OnStartCommand(intent, StartCommandFlags.None, ++startId);
        });
    }
}
