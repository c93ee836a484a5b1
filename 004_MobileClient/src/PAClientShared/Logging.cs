using System;
using System.Runtime.CompilerServices;

namespace PAClientShared
{
    public static class Logging
    {
        /// <summary>
        /// Where every class logger writes. The platform sets its own at start.
        /// </summary>
        public static IPALog AppLogger { get; set; } = new RecentEntriesLog();

        /// <summary>
        /// A logger for one class; with no name, the calling class names it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IPALog GetClassLogger(string name = "")
        {
            if (string.IsNullOrEmpty(name))
                name = EH.TypeNameAt(1);
            return new ClassLogger(name);
        }

        /// <summary>
        /// True when the app logger keeps debug entries.
        /// </summary>
        public static bool IsDebug()
        {
            return AppLogger is RecentEntriesLog log && log.Level == PaLogLevel.Debug;
        }

        /// <summary>
        /// Marks the result failed with the message for the user, and logs the exception's message.
        /// </summary>
        public static void LogExceptionSetErrorMessage(IPALog log, dtoResult result, Exception ex, string message)
        {
            result.Result = false;
            result.MessageText = message;
            log.WarnFormat("{0} {1}: {2}", message, ex.GetType().Name, ex.Message);
        }

        class ClassLogger : IPALog
        {
            readonly string m_prefix;

            public ClassLogger(string name)
            {
                m_prefix = name + ": ";
            }

            public void Debug(string message) { AppLogger.Debug(m_prefix + message); }
            public void DebugFormat(string format, params object[] args) { AppLogger.DebugFormat(m_prefix + format, args); }
            public void Info(string message) { AppLogger.Info(m_prefix + message); }
            public void InfoFormat(string format, params object[] args) { AppLogger.InfoFormat(m_prefix + format, args); }
            public void WarnFormat(string format, params object[] args) { AppLogger.WarnFormat(m_prefix + format, args); }
            public void Error(string message) { AppLogger.Error(m_prefix + message); }
            public void SetLevel(PaLogLevel level) { AppLogger.SetLevel(level); }
            public string GetMoreRecentEntries(int maxBytes, int withinMs) { return AppLogger.GetMoreRecentEntries(maxBytes, withinMs); }
        }
    }
}
