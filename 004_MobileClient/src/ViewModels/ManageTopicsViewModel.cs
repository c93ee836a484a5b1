using System.Collections.ObjectModel;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The current circle's topics, kept up to date while topics are made or renamed.
    /// </summary>
    public class ManageTopicsViewModel
    {
        public ManageTopicsViewModel()
        {
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.TopicCreateAttemptComplete.ToString(), UpdateTopicMembership);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.TopicUpdated.ToString(), UpdateTopicMembership);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString(), UpdateTopicMembership);
            UpdateTopicMembership(null);
        }

        public ObservableCollection<TopicItem> Topics { get; } = new ObservableCollection<TopicItem>();

        /// <summary>
        /// Lists the circle's topics anew; obj is the message that told of a change, or null.
        /// </summary>
        public void UpdateTopicMembership(VVMessages obj)
        {
            var host = App.CurrentHost;
            // Topic messages name the circle in AppID, settings messages in String1.
            string appID = obj?.AppID ?? obj?.String1;
            if (host == null || (appID != null && !host.AppID.EqualsInsensitive(appID)))
                return;

            Device.BeginInvokeOnMainThread(() =>
            {
                Topics.Clear();
                foreach (var topic in host.GetMergedTopics())
                {
                    Topics.Add(new TopicItem(host, topic));
                }
            });
        }
    }
}
