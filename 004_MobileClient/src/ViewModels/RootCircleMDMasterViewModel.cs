using System.Collections.ObjectModel;
using System.ComponentModel;
using MobileClient.Messages;
using MobileClient.Views;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The side menu of a circle: the current circle's name and its topics.
    /// </summary>
    public class RootCircleMDMasterViewModel : INotifyPropertyChanged
    {
        string _circleName = string.Empty;

        public RootCircleMDMasterViewModel()
        {
            // RootCircleMD.CircleSelected reads the list right after sending this, so it is filled at once.
            MessagingCenter.Subscribe<RootCircleMD>(this, "CircleSelected", OnCircleSelected);
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString(), OnCircleSettingsChanged);
            LoadTopics(false);
        }

        public ObservableCollection<TopicItem> MenuItems { get; } = new ObservableCollection<TopicItem>();

        public string CircleName
        {
            get { return _circleName; }
            private set { _circleName = value; OnPropertyChanged(nameof(CircleName)); }
        }

        void OnCircleSelected(RootCircleMD sender)
        {
            LoadTopics(true);
        }

        /// <summary>
        /// A topic made or renamed, here or on another device.
        /// </summary>
        void OnCircleSettingsChanged(VVMessages obj)
        {
            if (App.CurrentHost != null && App.CurrentHost.AppID.EqualsInsensitive(obj.String1))
            {
                Device.BeginInvokeOnMainThread(() => LoadTopics(true));
            }
        }

        /// <summary>
        /// Fills the menu with App.CurrentHost's topics; CircleInitialLoad then lets the menu select App.TopicID.
        /// </summary>
        void LoadTopics(bool announce)
        {
            var host = App.CurrentHost;
            MenuItems.Clear();
            if (host == null)
                return;

            CircleName = host.Settings.DisplayName;
            foreach (var topic in host.GetMergedTopics())
            {
                MenuItems.Add(new TopicItem(host, topic));
            }

            if (announce)
                MessagingCenter.Send(new VVMessages { AppID = host.AppID }, VVMEvents.CircleInitialLoad.ToString());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
