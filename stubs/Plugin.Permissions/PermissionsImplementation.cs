// Stand-in for Plugin.Permissions (not served): the plugin completes the permission requests made through
// it when the activity hands it the results; the app makes none through the plugin, so none is waiting.
using Android.Content.PM;

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}
