// Stand-in for the Android support library's ContextCompat, ActivityCompat and FileProvider, and the OS's
// runtime permissions: a permission the user allowed is kept in permissions.txt in the data folder; a
// request asks the user through the phone's own dialog (ActivityThread.AskUser) and hands the results
// to the activity.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Uri = Android.Net.Uri;

namespace Android.Content.PM
{
    static class RuntimePermissions
    {
        static readonly object Gate = new object();

        static string StoreFile => Path.Combine(ActivityThread.DataFolder, "permissions.txt");

        public static bool IsGranted(string permission)
        {
            lock (Gate)
                return File.Exists(StoreFile) && File.ReadAllLines(StoreFile).Contains(permission);
        }

        /// <summary>
        /// Asks for each permission not yet allowed, then hands the activity the results on the UI thread.
        /// </summary>
        public static async void Request(Activity activity, string[] permissions, int requestCode)
        {
            foreach (var permission in permissions.Distinct().Where(permission => !IsGranted(permission)).ToList())
            {
                var name = permission.Substring(permission.LastIndexOf('.') + 1);
                if (await ActivityThread.AskUser($"Allow {ActivityThread.App.GetName().Name} {name}?", new[] { "Allow", "Deny" }) == "Allow")
                {
                    lock (Gate)
                        File.AppendAllLines(StoreFile, new[] { permission });
                }
            }

            var results = permissions.Select(permission => IsGranted(permission) ? Permission.Granted : Permission.Denied).ToArray();
            ActivityThread.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) => RuntimePermissions.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// A content URI for a file in the data folder, under an authority of a provider the app's
        /// manifest declares.
        /// </summary>
        public static Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            using var stream = ActivityThread.App.GetManifestResourceStream("AndroidManifest.xml");
            XNamespace android = "http://schemas.android.com/apk/res/android";
            var declared = stream != null && XDocument.Load(stream).Descendants("provider")
                .Any(provider => ((string)provider.Attribute(android + "authorities"))?.Split(';').Contains(authority) == true);
            if (!declared)
                throw new ArgumentException("The app's manifest declares no provider with the authority " + authority);
            var path = Path.GetRelativePath(ActivityThread.DataFolder, file.AbsolutePath).Replace('\\', '/');
            return Uri.Parse($"content://{authority}/{string.Join("/", path.Split('/').Select(System.Uri.EscapeDataString))}");
        }
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => RuntimePermissions.Request(activity, permissions, requestCode);
    }
}
