/*
 * Lists the notifications kept by the shared NotificationHubGlobal instance. LoadNotifications
 * reads them and then replaces the whole list on the main thread; the constructor does this once.
 * Dismissing goes straight to the hub, and the list changes only when LoadNotifications runs
 * again.
 */
using System;
using System.Collections.ObjectModel;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// Messages from the circles' other devices, newest first; dismissed ones only when the
    /// settings say to show them.
    /// </summary>
    public class NotificationHubViewModel
    {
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

        public NotificationHubViewModel()
        {
            LoadNotifications();
        }

        public ObservableCollection<PaMobileQueryResult> Notifications { get; } = new ObservableCollection<PaMobileQueryResult>();

        public bool ShowDismissedNotifications
        {
            // False also when no settings are loaded.
            get { return FendaDorConfig.Settings?.ShowDismissedNotifications == true; }
        }

        /// <summary>
        /// Lists the notifications anew, on the main thread.
        /// </summary>
        public void LoadNotifications()
        {
            // The entries are read on the calling thread; only the clear and refill of the bound
            // list wait for the main thread.
            var entries = NotificationHubGlobal.Instance.GetNotifications();
            Device.BeginInvokeOnMainThread(() =>
            {
                Notifications.Clear();
                entries.ForEach(entry => Notifications.Add(new PaMobileQueryResult(entry)));
            });
        }

        /// <summary>
        /// Dismisses by the entry's source message ID and does not reload the list itself. A null
        /// entry is ignored, and an exception from the hub is logged rather than passed to the
        /// caller.
        /// </summary>
        public void OnDismissEntry(PaMobileQueryResult entry)
        {
            try
            {
                if (entry != null)
                    NotificationHubGlobal.Instance.Dismiss(entry.paqre_SourceMsgID);
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }
    }
}
