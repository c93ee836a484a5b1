/*
 * Represents one topic row, holding its ID, its name and its unread count. The count is read from
 * the host when the row is built. It is read again whenever MessagesChangedEvt names this circle
 * and this topic, or names no topics, and it is set to zero when the row is marked read. Name and
 * ID are fixed at construction.
 */
using System.ComponentModel;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// A topic of a circle as a list row: its name and the messages not read yet.
    /// </summary>
    public class TopicItem : INotifyPropertyChanged
    {
        readonly PrivAppHost m_host;
        int _unreadCount;

        public TopicItem(PrivAppHost host, TopicMergedSettings topic)
        {
            m_host = host;
            TopicID = topic.PublicSettings.ID;
            Name = topic.PrivateSettings.Name;
            // The field is set directly, since no binding is attached yet to hear a change.
            _unreadCount = host.GetUnreadCountForTopic(TopicID);

            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.MessagesChangedEvt.ToString(), OnMessagesChanged);
        }

        public string TopicID { get; private set; }

        public string Name { get; private set; }

        public int UnreadCount
        {
            get { return _unreadCount; }
            private set
            {
                _unreadCount = value;
                OnPropertyChanged(nameof(UnreadCount));
                // HasUnread is derived from the count, so it is announced with it.
                OnPropertyChanged(nameof(HasUnread));
            }
        }

        public bool HasUnread
        {
            get { return _unreadCount > 0; }
        }

        /// <summary>
        /// The topic's messages count as read, on this device.
        /// </summary>
        public void ResetUnreadCount()
        {
            // The host is told first, so a recount after the next message does not bring the old
            // number back.
            m_host.ResetUnreadCount(TopicID);
            UnreadCount = 0;
        }

        void OnMessagesChanged(VVMessages obj)
        {
            // The recount runs on whatever thread sent the message; it is not posted to the main
            // thread. A null TopicsAffected means all topics.
            if (m_host.AppID.EqualsInsensitive(obj.AppID) && (obj.TopicsAffected == null || obj.TopicsAffected.Contains(TopicID, true)))
            {
                UnreadCount = m_host.GetUnreadCountForTopic(TopicID);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
