namespace PAClientShared
{
    public enum PaLogLevel
    {
        Debug,
        Info,
        Warn,
        Error,
    }

    /// <summary>
    /// A logger. Class loggers (Logging.GetClassLogger) hand every call to Logging.AppLogger, so
    /// SetLevel and GetMoreRecentEntries act on the app logger whichever logger they are called on.
    /// </summary>
    public interface IPALog
    {
        void Debug(string message);
        void DebugFormat(string format, params object[] args);
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void WarnFormat(string format, params object[] args);
        void Error(string message);

        /// <summary>Entries below the level are neither written nor kept.</summary>
        void SetLevel(PaLogLevel level);

        /// <summary>
        /// The kept entries of the last withinMs milliseconds, oldest first, one a line, at most
        /// maxBytes (UTF-8) of the newest; empty when there are none.
        /// </summary>
        string GetMoreRecentEntries(int maxBytes, int withinMs);
    }
}
