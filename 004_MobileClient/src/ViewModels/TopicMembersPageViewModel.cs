using System.Collections.ObjectModel;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The members of the topic shown (App.TopicID of App.CurrentHost when the tab was made).
    /// </summary>
    public class TopicMembersPageViewModel
    {
        readonly PrivAppHost m_host;
        readonly string m_topicID;

        public TopicMembersPageViewModel()
        {
            m_host = App.CurrentHost;
            m_topicID = App.TopicID;
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString(), OnCircleSettingsChanged);
            LoadMembers();
        }

        public ObservableCollection<TopicMember> Members { get; } = new ObservableCollection<TopicMember>();

        /// <summary>
        /// Lists the topic's members anew, as after members were added.
        /// </summary>
        public void LoadMembers()
        {
            var topic = m_host?.GetMergedTopicByID(m_topicID);
            Members.Clear();
            if (topic == null)
                return;

            foreach (var member in CircleMembers.Of(m_host, topic.PublicSettings.Members))
            {
                Members.Add(member);
            }
        }

        void OnCircleSettingsChanged(VVMessages obj)
        {
            if (m_host != null && m_host.AppID.EqualsInsensitive(obj.String1))
                Device.BeginInvokeOnMainThread(LoadMembers);
        }
    }
}
