/*
 * Shows one topic's name and members. Setting TopicID loads them through App.CurrentHost at that
 * moment. A CircleSettingsChanged message for the current circle reloads them on the main thread.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// A topic of the current circle: its name and its members.
    /// </summary>
    public class TopicDetailsViewModel : INotifyPropertyChanged
    {
        string m_topicID;
        string _name = string.Empty;

        public TopicDetailsViewModel()
        {
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString(), OnCircleSettingsChanged);
        }

        public string TopicID
        {
            get { return m_topicID; }
            // Loading happens inside the setter, so the page sees the name and members as soon as
            // the ID is assigned.
            set { m_topicID = value; Load(); }
        }

        public string Name
        {
            get { return _name; }
            private set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public ObservableCollection<CircleMember> Members { get; } = new ObservableCollection<CircleMember>();

        void OnCircleSettingsChanged(VVMessages obj)
        {
            // For this event the circle's AppID arrives in String1, compared case-insensitively;
            // messages for other circles are ignored.
            if (App.CurrentHost != null && App.CurrentHost.AppID.EqualsInsensitive(obj.String1))
                Device.BeginInvokeOnMainThread(Load);
        }

        void Load()
        {
            var topic = App.CurrentHost?.GetMergedTopicByID(m_topicID);
            // With no host or an unknown topic, the previous name and members stay as they were.
            if (topic == null)
                return;

            Name = topic.PrivateSettings.Name;
            // Members are rebuilt from the topic's public member list each time, so removed
            // members disappear.
            Members.Clear();
            foreach (var member in CircleMembers.Of(App.CurrentHost, topic.PublicSettings.Members))
            {
                Members.Add(member);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
