using Android.Util;
using PAClientShared;

namespace DroidShared
{
    /// <summary>
    /// The app logger on Android: keeps the recent entries Troubleshooting shows, and writes each
    /// line to the device log.
    /// </summary>
    public class DroidLogging : RecentEntriesLog
    {
        const string TAG = "Circles";

        protected override void Output(PaLogLevel level, string line)
        {
            LogPriority priority = level == PaLogLevel.Debug ? LogPriority.Debug
                : level == PaLogLevel.Info ? LogPriority.Info
                : level == PaLogLevel.Warn ? LogPriority.Warn
                : LogPriority.Error;
            Log.WriteLine(priority, TAG, line);
        }
    }
}
