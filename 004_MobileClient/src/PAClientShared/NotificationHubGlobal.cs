using System;
using System.Collections.Generic;
using System.Linq;

namespace PAClientShared
{
    /// <summary>
    /// The notifications of this run: one entry for each message that came from another device,
    /// newest first. A dismissed entry is left out unless the settings' ShowDismissedNotifications is on.
    /// </summary>
    public class NotificationHubGlobal
    {
        public static NotificationHubGlobal Instance { get; } = new NotificationHubGlobal();

        readonly List<PaQueryResultEntry> m_entries = new List<PaQueryResultEntry>();

        public event EventHandler NotificationsChanged;

        public List<PaQueryResultEntry> GetNotifications()
        {
            bool showDismissed = PrivAppConfig.Settings?.ShowDismissedNotifications == true;
            lock (m_entries)
            {
                return m_entries.Where(e => showDismissed || !e.paqre_Dismissed).Reverse().ToList();
            }
        }

        public void Dismiss(string msgID)
        {
            lock (m_entries)
            {
                m_entries.Where(e => e.paqre_SourceMsgID == msgID).ToList().ForEach(e => e.paqre_Dismissed = true);
            }
            ClientShared.Instance.PlatformSpecificHandler?.HideToast(msgID);
            NotificationsChanged?.Invoke(this, EventArgs.Empty);
        }

        internal void Add(PaQueryResultEntry entry)
        {
            lock (m_entries)
            {
                m_entries.Add(entry);
            }
            ClientShared.Instance.PlatformSpecificHandler?.ShowToastNotification(entry);
            NotificationsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
