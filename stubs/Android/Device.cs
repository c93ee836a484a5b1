// Stand-in for more of Mono.Android: system services (clipboard, input method), toasts, the device log,
// external storage, the manifest's permission names, launch modes and permission results, intent
// extras and flags. The clipboard, toasts and the log are kept in the phone's data folder and shown by
// the phone stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views.InputMethods;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Content
{
    public partial class Context
    {
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";

        public Context ApplicationContext => ActivityThread.Application;

        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            ClipboardService => ClipboardManager.Device,
            InputMethodService => InputMethodManager.Device,
            _ => null,
        };

        public void StartService(Intent service) => ActivityThread.StartService(service);
    }

    public partial class Intent
    {
        /// <summary>
        /// The extras put on the intent; null when it has none.
        /// </summary>
        public Bundle Extras => extras.Count == 0 ? null : extras.Aggregate(new Bundle(), (bundle, extra) =>
        {
            bundle.PutString(extra.Key, extra.Value);
            return bundle;
        });

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }
    }

    /// <summary>
    /// The phone's clipboard, kept in clipboard.txt in the data folder; the phone shows what is copied.
    /// </summary>
    public class ClipboardManager : Java.Lang.Object
    {
        internal static readonly ClipboardManager Device = new ClipboardManager();

        static string StoreFile => Path.Combine(ActivityThread.DataFolder, "clipboard.txt");

        public string Text
        {
            get => File.Exists(StoreFile) ? File.ReadAllText(StoreFile) : null;
            set
            {
                File.WriteAllText(StoreFile, value);
                ActivityThread.Log("clipboard: " + value);
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public class Binder : Java.Lang.Object, IBinder
    {
    }

    public static class Environment
    {
        /// <summary>
        /// The shared storage's folder of that type: sdcard/TYPE in the data folder (not made here).
        /// </summary>
        public static Java.IO.File GetExternalStoragePublicDirectory(string type) => new Java.IO.File(Path.Combine(ActivityThread.DataFolder, "sdcard", type));
    }
}

namespace Android.Util
{
    public enum LogPriority
    {
        Debug = 3,
        Info = 4,
        Warn = 5,
        Error = 6,
    }

    /// <summary>
    /// The device log (logcat), kept in logcat.txt in the data folder, one "P/tag: message" line each.
    /// </summary>
    public static class Log
    {
        static readonly object Gate = new object();

        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            var line = $"{"??DIWE"[(int)priority - 1]}/{tag}: {msg}{System.Environment.NewLine}";
            lock (Gate)
                File.AppendAllText(Path.Combine(ActivityThread.DataFolder, "logcat.txt"), line);
            return line.Length;
        }
    }
}

namespace Android.Views
{
    public partial class View
    {
        IBinder windowToken;

        /// <summary>
        /// The token of the window the view is in, which its top view holds.
        /// </summary>
        public IBinder WindowToken => Parent?.WindowToken ?? (windowToken ??= new Binder());
    }

    public partial class Window
    {
        public View DecorView => Content;
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags
    {
        None = 0,
    }

    public partial class InputMethodManager
    {
        internal static readonly InputMethodManager Device = new InputMethodManager();

        /// <summary>
        /// The phone stand-in types into views without a soft keyboard: none is shown to hide.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>
    /// A toast is shown by the phone as a toast: line.
    /// </summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => ActivityThread.Log("toast: " + text);
    }
}
