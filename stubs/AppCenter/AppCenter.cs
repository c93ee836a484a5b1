// Stand-in for Microsoft.AppCenter (not served): errors are written to the trace log.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// Does nothing here; App Center's Start starts the given services.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
