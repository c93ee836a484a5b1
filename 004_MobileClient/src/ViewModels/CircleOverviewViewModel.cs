/*
 * Keeps the sorted list of every circle in ClientShared.Instance.FendaDors and reacts to messages
 * about those circles. The constructor subscribes to NewCircleFound, CircleSelected and
 * CircleSettingsChanged, and loads the list at once only when App.CurrentHost is already set.
 * Circles is a plain List, so views learn of any rebuild, addition or resort only through the
 * "Circles" property change. Selecting a different circle switches App.CurrentHost and sends
 * NavigateToCircle with that AppID.
 */
using PAClientShared;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using MobileClient.Messages;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    public class CircleOverviewViewModel : INotifyPropertyChanged
    {
        #region Public Properties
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
        /// <summary>
        /// No item-level notifications; NewCircleFound swaps in a whole new list, while LoadCircles
        /// and settings changes reuse and resort this one.
        /// </summary>
        public List<CircleItem> Circles { get; set; }
        public Command CreateCircleCmd { get; set; }
        #endregion //Public Properties

        #region Public Methods

        public CircleOverviewViewModel()
        {
            using (MethodLoggerX.Log(""))
            {
                this.Circles = new List<CircleItem>();

                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.NewCircleFound.ToString(), NewCircleFound);

                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSelected.ToString(), CircleSelected);

                MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString(), OnCircleSettingsChanged);

                if (App.CurrentHost != null)
                    LoadCircles();

            }
        }

        /// <summary>
        /// Returns 0 when the ID is not a key of FendaDors or when the lookup throws.
        /// </summary>
        public int GetUnreadCountForCircleID(string circleID)
        {
            int result = 0;

            try
            {
                if (ClientShared.Instance.FendaDors.ContainsKey(circleID))
                {
                    FendaDorHost papp = ClientShared.Instance.FendaDors[circleID];

                    result = papp.GetUnreadCountForCircle();
                }

            }
            catch (Exception ex)
            {
                // The log entry includes the name and value of circleID.
                EH.StdLogException(log, ex, ReflectionHelper.PrintNameVal<String>(() => circleID));
            }

            return result;

        }

        /// <summary>
        /// Rebuilds Circles from every host, creating one item per entry, then sorts by CircleName.
        /// </summary>
        void LoadCircles()
        {
            using (MethodLoggerX.Log(""))
            {

                try
                {
                    this.Circles.Clear();
                    foreach (var kvp in ClientShared.Instance.FendaDors)
                    {

                        //kvp.Key =  AppID
                        //kvp.Value = FendaDorHost
                        AppSettings settings = kvp.Value.GetSettings();

                        // A missing DateCreatedUTC becomes default(DateTime) before being
                        // converted to local time.
                        CircleItem ci = new CircleItem
                        {

                            CircleName = settings.DisplayName,
                            CircleId = settings.ID,
                            UnreadMessageCount = GetUnreadCountForCircleID(settings.ID),

                            Description = settings.Description,
                            CreationDate = settings.DateCreatedUTC.GetValueOrDefault().ToLocalTime(),
                            AppID = kvp.Key,
                            Host = kvp.Value

                        };

                        this.Circles.Add(ci);
                    }


                    // Sorts with string CompareTo; for example, Work, Family becomes Family, Work.
                    this.Circles.Sort((CircleItem ci1, CircleItem ci2) =>
                    {
                        return ci1.CircleName.CompareTo(ci2.CircleName);
                    }
                    );


                    OnPropertyChanged("Circles");

                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
        }

        /// <summary>
        /// Builds the new item without CircleId or UnreadMessageCount, so its count stays 0 until a
        /// sync message for that AppID arrives.
        /// </summary>
        private void NewCircleFound(VVMessages obj)
        {
            using (MethodLoggerX.Log(""))
            {
                string appID = obj.String1;

                FendaDorHost papp = ClientShared.Instance.FendaDors[appID];
                AppSettings settings = papp.GetSettings();

                CircleItem ci = new CircleItem
                {
                    CircleName = settings.DisplayName,
                    Description = settings.Description,
                    CreationDate = settings.DateCreatedUTC.GetValueOrDefault().ToLocalTime(),
                    AppID = appID,
                    Host = papp
                };

                // The sorted copy is built on the calling thread, and only the swap onto Circles
                // happens on the main thread.
                List<CircleItem> lci = new List<CircleItem>();
                lci.AddRange(Circles);


                lci.Add(ci);


                lci.Sort((CircleItem ci1, CircleItem ci2) =>
                {
                    return ci1.CircleName.CompareTo(ci2.CircleName);
                }
                );

                Device.BeginInvokeOnMainThread(() =>
                {
                    this.Circles = new List<CircleItem>();
                    this.Circles.AddRange(lci);
                    OnPropertyChanged("Circles");
                });
            }
        }

        /// <summary>
        /// Does nothing when the chosen AppID is already the current host's, so picking the open
        /// circle again does not navigate.
        /// </summary>
        private void CircleSelected(VVMessages obj)
        {
            string appID = obj.String1;

            if (App.CurrentHost == null || appID != App.CurrentHost.AppID)
            {
                App.CurrentHost = ClientShared.Instance.FendaDors[appID];
                MessagingCenter.Send<VVMessages>(new VVMessages { String1 = appID }, VVMEvents.NavigateToCircle.ToString());
            }
        }

        /// <summary>
        /// Updates every item with this AppID through its setters, which raise their own changes,
        /// then resorts in place, since a new name can move the row.
        /// </summary>
        private void OnCircleSettingsChanged(VVMessages obj)
        {
            using (MethodLoggerX.Log(""))
            {
                string appID = obj.String1;

                // The indexer is used directly, without the ContainsKey check that
                // GetUnreadCountForCircleID makes.
                FendaDorHost papp = ClientShared.Instance.FendaDors[appID];
                AppSettings settings = papp.GetSettings();

                //Look for the circle in the list of circles and update the
                foreach (CircleItem ci in Circles)
                {
                    if (ci.AppID == appID)
                    {
                        // The message comes on the main thread; the item's own handler, after this one, shows the values.
                        ci.CircleName = settings.DisplayName;
                        ci.Description = settings.Description;
                        ci.CreationDate = settings.DateCreatedUTC.GetValueOrDefault().ToLocalTime();
                    }
                }

                //Resort circles...
                this.Circles.Sort((CircleItem ci1, CircleItem ci2) =>
                {
                    return ci1.CircleName.CompareTo(ci2.CircleName);
                }
                );

                OnPropertyChanged("Circles");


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
