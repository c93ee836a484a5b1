// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Database and Android.Provider:
// contexts, intents, shared preferences and the calendar provider, kept in files under the phone's data folder.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Uri = Android.Net.Uri;

namespace Android.Content
{
    public partial class Context : Java.Lang.Object
    {
        public Resources Resources => Resources.Device;

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public PackageManager PackageManager { get; } = new PackageManager();

        /// <summary>
        /// Gives the name of the app's assembly, whereas Android gives the package name declared in
        /// the manifest.
        /// </summary>
        public string PackageName => ActivityThread.App.GetName().Name;

        public Java.IO.File FilesDir => Folder("files");

        public Java.IO.File CacheDir => Folder("cache");

        public Java.IO.File ExternalCacheDir => Folder("external-cache");

        public virtual void StartActivity(Intent intent) => ActivityThread.StartActivity(intent);

        static Java.IO.File Folder(string name) => new Java.IO.File(Directory.CreateDirectory(Path.Combine(ActivityThread.DataFolder, name)).FullName);
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewTask = 0x10000000,
    }

    public partial class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();
        readonly List<string> categories = new List<string>();

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>
        /// The context is not used here and only the activity type is kept, while Android also
        /// takes the package from the context to name the component.
        /// </summary>
        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        public Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// The activity class the intent names; null for an intent that other apps handle.
        /// </summary>
        internal Type Component { get; }

        internal Intent Target { get; private set; }

        public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser) { Target = target };

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value : null;

        public Intent SetData(Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetDataAndType(Uri data, string type)
        {
            Type = type;
            return SetData(data);
        }

        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public override string ToString() => Target != null ? "chooser: " + Target : $"intent {Action} {Data}" + (Type != null ? " " + Type : "");
    }

    public interface IDialogInterface
    {
        void Cancel();

        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which)
        {
            Which = which;
        }

        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();

        bool GetBoolean(string key, bool defValue);

        void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);

        void Apply();
    }

    public interface ISharedPreferencesOnSharedPreferenceChangeListener
    {
        void OnSharedPreferenceChanged(ISharedPreferences sharedPreferences, string key);
    }

    /// <summary>
    /// One set of shared preferences, kept in shared_prefs/NAME.json in the data folder.
    /// </summary>
    sealed class SharedPreferencesFile : Java.Lang.Object, ISharedPreferences, ISharedPreferencesEditor
    {
        static readonly Dictionary<string, SharedPreferencesFile> Files = new Dictionary<string, SharedPreferencesFile>();
        readonly string path;
        readonly Dictionary<string, string> values;
        readonly Dictionary<string, string> edits = new Dictionary<string, string>();
        readonly List<ISharedPreferencesOnSharedPreferenceChangeListener> listeners = new List<ISharedPreferencesOnSharedPreferenceChangeListener>();

        SharedPreferencesFile(string name)
        {
            path = Path.Combine(Directory.CreateDirectory(Path.Combine(ActivityThread.DataFolder, "shared_prefs")).FullName, name + ".json");
            values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
        }

        /// <summary>
        /// The app's default preferences, as PreferenceManager keeps them.
        /// </summary>
        internal static SharedPreferencesFile Default => Get(ActivityThread.Application.PackageName + "_preferences");

        internal static SharedPreferencesFile Get(string name)
        {
            lock (Files)
            {
                return Files.TryGetValue(name, out var file) ? file : Files[name] = new SharedPreferencesFile(name);
            }
        }

        /// <summary>
        /// Every call returns this same object, so unapplied edits are shared by all callers,
        /// unlike Android, where each Edit call gives a new editor with its own pending changes.
        /// </summary>
        public ISharedPreferencesEditor Edit() => this;

        public bool GetBoolean(string key, bool defValue) => values.TryGetValue(key, out var value) ? bool.Parse(value) : defValue;

        /// <summary>
        /// The listener is held strongly here, while Android keeps only a weak reference to it.
        /// </summary>
        public void RegisterOnSharedPreferenceChangeListener(ISharedPreferencesOnSharedPreferenceChangeListener listener) => listeners.Add(listener);

        public ISharedPreferencesEditor PutBoolean(string key, bool value)
        {
            edits[key] = value.ToString();
            return this;
        }

        /// <summary>
        /// Stores the edits; listeners hear of each key whose value changed.
        /// </summary>
        public void Apply()
        {
            var changed = edits.Where(edit => !values.TryGetValue(edit.Key, out var old) || old != edit.Value).Select(edit => edit.Key).ToList();
            foreach (var edit in edits)
                values[edit.Key] = edit.Value;
            edits.Clear();
            // The file is written before Apply returns, whereas Android's Apply writes to disk
            // asynchronously.
            File.WriteAllText(path, JsonSerializer.Serialize(values));
            foreach (var key in changed)
                foreach (var listener in listeners.ToList())
                    listener.OnSharedPreferenceChanged(this, key);
        }
    }

    public sealed class ContentValues : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void Put(string key, string value) => Values[key] = value;

        public void Put(string key, long value) => Values[key] = value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Answers for the calendar provider (content://com.android.calendar/TABLE[/ID]), whose rows are
    /// kept in calendar.json in the data folder. A selection is one "column=value" test.
    /// </summary>
    public class ContentResolver : Java.Lang.Object
    {
        static readonly object Gate = new object();

        static string StoreFile => Path.Combine(ActivityThread.DataFolder, "calendar.json");

        public Uri Insert(Uri url, ContentValues values)
        {
            var (table, _) = Parse(url);
            lock (Gate)
            {
                var tables = Load();
                var rows = tables.TryGetValue(table, out var list) ? list : tables[table] = new List<Dictionary<string, string>>();
                var id = rows.Select(row => long.Parse(row["_id"], CultureInfo.InvariantCulture)).DefaultIfEmpty().Max() + 1;
                rows.Add(new Dictionary<string, string>(values.Values) { ["_id"] = id.ToString(CultureInfo.InvariantCulture) });
                File.WriteAllText(StoreFile, JsonSerializer.Serialize(tables));
                ActivityThread.Log($"calendar: {table}/{id} inserted" + (values.Values.TryGetValue("title", out var title) ? $" \"{title}\"" : ""));
                return Uri.Parse($"content://com.android.calendar/{table}/{id}");
            }
        }

        /// <summary>
        /// The sortOrder is ignored here, so rows come back in the order they were stored, while
        /// the provider sorts them by it.
        /// </summary>
        public ICursor Query(Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var (table, id) = Parse(uri);
            List<Dictionary<string, string>> rows;
            lock (Gate)
            {
                rows = Load().TryGetValue(table, out var list) ? list : new List<Dictionary<string, string>>();
            }

            if (id != null)
                rows = rows.Where(row => row["_id"] == id).ToList();
            if (!string.IsNullOrEmpty(selection))
            {
                var args = new Queue<string>(selectionArgs ?? Array.Empty<string>());
                var test = selection.Split('=', 2);
                var value = test.Length > 1 ? test[1].Trim().Trim('\'', '"') : null;
                if (value == "?")
                    value = args.Dequeue();
                rows = rows.Where(row => row.TryGetValue(test[0].Trim(), out var cell) && cell == value).ToList();
            }

            var columns = projection ?? rows.SelectMany(row => row.Keys).Distinct().ToArray();
            return new MatrixCursor(columns, rows.Select(row => columns.Select(column => row.TryGetValue(column, out var cell) ? cell : null).ToArray()).ToList());
        }

        static (string Table, string Id) Parse(Uri uri)
        {
            var parsed = new System.Uri(uri.ToString());
            if (parsed.Scheme != "content" || parsed.Host != "com.android.calendar")
                throw new ArgumentException("Unknown URL " + uri);
            var segments = parsed.AbsolutePath.Trim('/').Split('/');
            return (segments[0], segments.Length > 1 ? segments[1] : null);
        }

        static Dictionary<string, List<Dictionary<string, string>>> Load() => File.Exists(StoreFile)
            ? JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, string>>>>(File.ReadAllText(StoreFile))
            : new Dictionary<string, List<Dictionary<string, string>>>();
    }

    public class CursorLoader : Java.Lang.Object
    {
        readonly Func<ICursor> query;

        public CursorLoader(Context context, Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            query = () => context.ContentResolver.Query(uri, projection, selection, selectionArgs, sortOrder);
        }

        public Java.Lang.Object LoadInBackground() => (Java.Lang.Object)query();
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The app's version is its manifest's versionName and versionCode, as Android reads them;
        /// without them, its assembly's: name major.minor.build, code the revision.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, int flags)
        {
            // The package name and flags are not checked, so any name gets this app's version,
            // where Android throws NameNotFoundException for a package that is not installed.
            var version = ActivityThread.App.GetName().Version ?? new Version();
            using var stream = ActivityThread.App.GetManifestResourceStream("AndroidManifest.xml");
            var manifest = stream == null ? null : XDocument.Load(stream).Root;
            XNamespace android = "http://schemas.android.com/apk/res/android";
            return new PackageInfo { PackageName = packageName, VersionName = (string)manifest?.Attribute(android + "versionName") ?? version.ToString(3), VersionCode = (int?)manifest?.Attribute(android + "versionCode") ?? Math.Max(0, version.Revision) };
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }
}

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int ColumnCount { get; }

        int GetColumnIndex(string columnName);

        int GetInt(int columnIndex);

        string GetString(int columnIndex);

        bool MoveToNext();
    }

    public class MatrixCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly IList<string[]> rows;
        int position = -1;

        internal MatrixCursor(string[] columns, IList<string[]> rows)
        {
            this.columns = columns;
            this.rows = rows;
        }

        public int ColumnCount => columns.Length;

        public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);

        /// <summary>
        /// A cell that is not an integer gives 0 in this stub, unlike Android's MatrixCursor, which
        /// throws NumberFormatException; a null cell gives 0 in both.
        /// </summary>
        public int GetInt(int columnIndex) => int.TryParse(GetString(columnIndex), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : 0;

        public string GetString(int columnIndex) => rows[position][columnIndex];

        public bool MoveToNext() => ++position < rows.Count;
    }

    public abstract class DataSetObserver : Java.Lang.Object
    {
        public virtual void OnChanged()
        {
        }
    }
}

namespace Android.Provider
{
    public static class CalendarContract
    {
        public static class Calendars
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/calendars");
        }

        public static class Events
        {
            public static Android.Net.Uri ContentUri => Android.Net.Uri.Parse("content://com.android.calendar/events");
        }
    }

    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// The device's id is made once and kept in android_id in the data folder.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name)
            {
                // Only android_id is answered and any other name gives null here, while Android
                // returns that setting's stored value.
                if (name != AndroidId)
                    return null;
                var file = Path.Combine(ActivityThread.DataFolder, "android_id");
                if (!File.Exists(file))
                    File.WriteAllText(file, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                return File.ReadAllText(file);
            }
        }
    }
}
