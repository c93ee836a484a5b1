// Stand-in for HockeySDK.Android's crash manager (not served): a registration is noted in the device log
// (logcat.txt in the phone's data folder); no crash report is sent anywhere.
using Android.Content;
using Android.Util;

namespace HockeyApp.Android
{
    public static class CrashManager
    {
        public static void Register(Context context, string appIdentifier) => Log.WriteLine(LogPriority.Info, "HockeyApp", "crash manager registered for " + appIdentifier);
    }
}
