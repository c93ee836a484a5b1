// Stand-in for ZXing.Net.Mobile's Android half (not served): Platform.Init, which makes the Forms scanner
// view usable on Android, and the handler that completes the scanner's camera permission requests. The
// scanner stand-in (stubs/ZXing.Net.Mobile.Forms) has no camera and asks for no permission, so neither
// has work to do.
using Android.Content.PM;

namespace ZXing.Net.Mobile.Android
{
    public static class PermissionsHandler
    {
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace ZXing.Net.Mobile.Forms.Android
{
    public static class Platform
    {
        public static void Init()
        {
        }
    }
}
