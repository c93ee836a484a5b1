/*
 * Shows one circle's name, description and active members, and lets the user remove a member.
 * Setting AppID runs LoadData, which resolves the host from ClientShared.Instance.FendaDors,
 * copies the settings into Name and Description, and rebuilds Members from the host's active
 * member IDs through the peer cache. A CircleSettingsChanged subscription made in the constructor
 * refreshes the same fields, but only for messages about this AppID. RemoveMember takes the row
 * out of Members at once and then asks the host to remove the member on a background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using PAClientShared;
using System.Threading.Tasks;
using Plugin.Media;
using Xamarin.Forms;
using MobileClient.Messages;

namespace MobileClient.ViewModels
{
    internal class CircleDetailsViewModel : INotifyPropertyChanged
    {

        #region Public Properties
        private static IPALog m_log = null;
        /// <summary>
        /// Stays null until LoadData runs; OnRemoveMember and LoadCircleMembers both read it.
        /// </summary>
        private FendaDorHost m_host;
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");

                return m_log;
            }
        }

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }
        /// <summary>
        /// Derived from the name; for example, "Family" gives "Family Details". Only LoadData
        /// raises its change, not the Name setter.
        /// </summary>
        public string FullTitle
        {
            get
            {
                return _name + " Details";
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
                // TrimmedDescription depends on the description, so its change is raised here as
                // well.
                OnPropertyChanged("TrimmedDescription");

            }
        }

        /// <summary>
        /// Text longer than 150 characters is cut; for example, 200 characters become the first 150
        /// plus "...", which is 153 in total. Text of 150 characters or fewer is returned
        /// unchanged.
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
        /// Created once in the constructor; LoadCircleMembers clears and refills this same
        /// instance, so bindings keep working without a replacement notification.
        /// </summary>
        public ObservableCollection<CircleMember> Members { get; set; }
        public Command RemoveMember { get; set; }
        #endregion //Public Properties

        #region Public Methods
        string m_appID = null;
        public string AppID
        {
            get
            {
                return m_appID;
            }
            set
            {
                this.m_appID = value;
                LoadData();
            }
        }

        /// <summary>
        /// Name and Description start as empty strings, so TrimmedDescription has text to measure
        /// before AppID is set.
        /// </summary>
        public CircleDetailsViewModel()
        {
            this.m_host = null;
            this.Name = "";
            this.Description = "";

            this.Members = new ObservableCollection<CircleMember>();
            
            this.RemoveMember = new Command(OnRemoveMember);

            MessagingCenter.Subscribe<VVMessages>(this, VVMEvents.CircleSettingsChanged.ToString(), OnCircleSettingsChanged);
        }

        #endregion //Public Methods

        #region Private methods

        /// <summary>
        /// The command parameter must be a CircleMember, and anything else is ignored. The row
        /// leaves the UI first; the host call runs afterwards and is not awaited.
        /// </summary>
        private void OnRemoveMember(object obj)
        {

            try
            {
                CircleMember cm = obj as CircleMember;

                if (cm == null)
                    return;

                this.Members.Remove(cm);

                Task.Factory.StartNew(() =>
                {
                    this.m_host.RemoveMember(cm.MasterProfileID);

                });


            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }

        }

        //If any settings are changed on this circle...
        private void OnCircleSettingsChanged(VVMessages obj)
        {
            try
            {
                // The message's String1 carries the AppID of the circle whose settings changed.
                string appId = obj.String1;  //Current AppID in ClientShared 
                // Messages about other circles return here without any work.
                if (!appId.EqualsInsensitive(AppID))
                    return;
                // Reads the settings again through GetSettings rather than using the stored
                // m_host.Settings.
                AppSettings appSettings = ClientShared.Instance.FendaDors[appId].GetSettings();

                Name = appSettings.DisplayName;
                Description = appSettings.Description;

                // A member added or removed on another device.
                Device.BeginInvokeOnMainThread(LoadCircleMembers);
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        /// <summary>
        /// Resolves the host for AppID, then fills the text fields and the members; any failure is
        /// logged and leaves whatever was set before it.
        /// </summary>
        public void LoadData()
        {
            try {
                this.m_host = ClientShared.Instance.FendaDors[AppID];
                AppSettings settings = this.m_host.Settings;

                Name = settings.DisplayName;
                Description = settings.Description;
                LoadCircleMembers();

                // Name and Description were already raised by their setters; Members and FullTitle
                // need these explicit calls because no setter raises them.
                OnPropertyChanged("Name");
                OnPropertyChanged("Description");
                OnPropertyChanged("Members");
                OnPropertyChanged("FullTitle");
            }
            catch(Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        
        }

        /// <summary>
        /// Clears Members, then adds the active members in name order; IDs with no cached master
        /// profile are skipped.
        /// </summary>
        private void LoadCircleMembers()
        {
            try{ 
                this.Members.Clear();
    
                var members = this.m_host.GetActiveCircleMembersMasterProfileIDs();

                List<CircleMember> cmList = new List<CircleMember>();

                foreach (String mp in members)
                {

                    var mps = this.m_host.PeerCache.GetMasterProfileByID(mp);

                    if (mps != null)
                    {
                        CircleMember circleMember = new CircleMember {
                            Name = mps.MasterProfileDisplayName,
                            Username = mps.MasterProfileUserName,
                            Email = mps.MasterProfileEmail,
                            Phone = mps.MasterProfilePhone,
                            MasterProfileID = mps.MasterProfileID
                        };

                        circleMember.ThumbnailSource = mps.SetImageFromMpfOrDefaultUserImage();

                        cmList.Add(circleMember);

                    }
                }

                // Sorting happens before the adds, so the collection receives one ordered add per
                // member.
                cmList.Sort((CircleMember cm1, CircleMember cm2) =>
                {
                    return cm1.Name.CompareTo(cm2.Name);
                }
                );

                foreach (CircleMember cm in cmList)
                {
                    this.Members.Add(cm);
                }
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }

        }




        #endregion //Private Methods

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
