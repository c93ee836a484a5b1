/*
 * One row in the circle list, holding a circle's display values together with its AppID and host.
 * Each instance subscribes in its constructor to SyncStatusChanged and CircleSettingsChanged, and
 * acts only when a message's String1 equals its AppID exactly. A sync message refreshes
 * UnreadMessageCount from the host on the main thread and re-raises the progress properties. A
 * settings message re-raises the name, description and date, so views reread values that the
 * list's owner has already written.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using PAClientShared;
using Xamarin.Forms;
using MobileClient.Messages;

namespace MobileClient.ViewModels
{
    public class CircleItem : INotifyPropertyChanged
    {
        #region Binding Properties

        private static IPALog m_log = null;
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");

                return m_log;
            }
        }

        private string _circleName;
        public string CircleName
        {
            get
            {
                return _circleName; 
            }
            set
            {
                _circleName = value;
                OnPropertyChanged("CircleName");
            }
        }

        private string _description;
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Recomputed from Description on each read: more than 150 characters gives the first 150
        /// plus "...". The Description setter does not raise a change for it.
        /// </summary>
        public string TrimmedDescription
        {
            get
            {
                int maxLength = 150;
                if (_description.Length > maxLength)
                {
                    //return first 150 characters
                    return _description.Substring(0, maxLength) + "...";
                }
                else
                    return _description;
            }
        }

        /// <summary>
        /// Derived from UnreadMessageCount on every read; any count above zero gives true.
        /// </summary>
        public bool HasUnreadMessages
        {
            get
            {
                if (UnreadMessageCount > 0)
                    return true;
                else
                    return false;

            }
        }


        private int _unreadMessageCount;

        public int UnreadMessageCount
        {
            get
            {
                return _unreadMessageCount;
            }
            set
            {
                _unreadMessageCount = value;
                OnPropertyChanged("UnreadMessageCount");
            }
        }
        /// <summary>
        /// Computed from CircleName each time it is read.
        /// </summary>
        public string Initials
        {
            get
            {
                return CircleName.ExtractInitials();
            }
        }


        /// <summary>
        /// Formats CreationDate with the current culture's short date pattern.
        /// </summary>
        public string CreationDateText
        {
            get
            {
                return CreationDate.ToShortDateString();
            }
        }

        public String CircleId
        {
            get;
            set;
        }
        public DateTime CreationDate
        {
            get;
            set;
        }

        #endregion //Binding Properties

        #region Public Properties
        public String AppID { get; set; }
        public FendaDorHost Host { get; set; }
        /// <summary>
        /// A fraction, not a percentage; for example, 250 of 1000 peer bytes gives 0.25. When Host
        /// is null or reading the sync info throws, it returns 100.0.
        /// </summary>
        public double SyncProgress
        {
            get
            {
                try
                {
                    if (Host == null)
                        return 100.0;
                    else
                    {
                        return (double)Host.FileMapManager.SyncInfo.PeerBytesDownloaded /
                               (double)Host.FileMapManager.SyncInfo.PeerBytesTotal;
                    }
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                    return 100.0;
                }
            }
        }
        /// <summary>
        /// True only while SyncProgress is below 1.0; for example, 0.25 shows the bar, while 1.0 or
        /// the 100.0 fallback hides it.
        /// </summary>
        public bool ShowProgress
        {
            get
            {
                return (SyncProgress < 1.00);
            }
        }

        #endregion //Public Properties

        #region Public Methods





        public CircleItem()
        {
            // Both subscriptions use this instance as the subscriber key, so each item gets its
            // own copy of every message.
            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.SyncStatusChanged.ToString(), OnSyncStatus);

            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString(), OnCircleSettingsChanged);
        }

        //If settings change update the circle item...
        private void OnCircleSettingsChanged(VVMessages obj)
        {
            // Uses ordinal, case-sensitive string equality with the message's AppID.
            if(this.AppID == obj.String1)
            {
                this.OnPropertyChanged("CircleName");
                this.OnPropertyChanged("Description");
                this.OnPropertyChanged("CreationDate");
            }
        }


        private void OnSyncStatus(VVMessages obj)
        {
            
            //Check if this is the app that Sharing is sending progress for...
            if (this.AppID == obj.String1)
            {

                // Messages from other devices come with the sync.
                Device.BeginInvokeOnMainThread(() => UnreadMessageCount = Host.GetUnreadCountForCircle());
                // These are raised at once on the sending thread, while the unread count update
                // waits for the main thread.
                OnPropertyChanged("SyncProgress");
                OnPropertyChanged("ShowProgress");
            }
        }


        #endregion //Public Methods

        #region INotifyPropertyChanged implementation

        // Event
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }

}
