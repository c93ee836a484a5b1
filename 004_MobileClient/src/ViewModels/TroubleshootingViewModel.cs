using PAClientShared;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The app log's recent lines, oldest first.
    /// </summary>
    public class TroubleshootingViewModel
    {
        const int MAX_LOG_BYTES = 64 * 1024;

        static IPALog m_log;
        static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }

        public LogLines LogItems { get; } = new LogLines();

        /// <summary>
        /// Lists the lines logged in the last withinMs milliseconds, as the settings page's check does.
        /// </summary>
        public void Refresh(int withinMs)
        {
            string entries = log.GetMoreRecentEntries(MAX_LOG_BYTES, withinMs);
            LogItems.Clear();
            if (entries.NotNullEmpty())
                LogItems.AddRange(entries.Split('\n'));
        }
    }
}
