/*
 * Lists the peers who are not yet in the current topic, lets the user tick some, and asks the
 * current host to add them. Setting AppID looks up the matching host and, when App.CurrentHost is
 * set, fills Members from App.CurrentHost and App.TopicID. Each peer is resolved through the peer
 * cache, wrapped as unselected, and sorted by name. AddMemberCmd checks that at least one row is
 * ticked, then collects the selected MasterProfileIDs on a background task and calls
 * AddTopicMembers. It always reports back through a single OperationComplete message that carries
 * the host's result or the logged error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;
using MobileClient;

namespace MobileClient.ViewModels
{
    public class AddTopicMemberViewModel : INotifyPropertyChanged
    {

        #region Private Members
        /// <summary>
        /// Host found for the current AppID; only the AppID setter assigns it, and the loading and
        /// adding code reads App.CurrentHost instead.
        /// </summary>
        private FendaDorHost m_host;
        private static IPALog m_log = null;
        /// <summary>
        /// Created on first use and shared by every instance because m_log is static.
        /// </summary>
        private static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");

                return m_log;
            }
        }
        #endregion //Private Members

        #region Public Properties
        /// <summary>
        /// LoadPeerTopicMembers replaces this collection rather than clearing it, so bound views
        /// see the new list only through the "Members" change raised at the end of that load.
        /// </summary>
        public ObservableCollection<WrappedSelection<TopicMember>> Members { get; set; } = new ObservableCollection<WrappedSelection<TopicMember>>();
        public AddTopicMemberViewModel()
        {

            // Built in the constructor so the command exists before any view binds to
            // AddMemberCmd.
            AddMemberCmd = new Command(OnAddMembers);
        }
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
                m_appID = value;
                // The host is assigned before loading so it always matches the new ID; if
                // App.CurrentHost is null, Members keeps its previous contents.
                this.m_host = ClientShared.Instance.FendaDors[this.AppID];
                
                if (App.CurrentHost != null)
                {
                    this.LoadPeerTopicMembers();
                }
                
            }
        }
        public void SelectAll()
        {
            foreach (WrappedSelection<TopicMember> wm in this.Members)
            {
                wm.IsSelected = true;
            }
        }
        public void SelectNone()
        {
            foreach (WrappedSelection<TopicMember> wm in this.Members)
            {
                wm.IsSelected = false;
            }
        }
        /// <summary>
        /// Stops at the first ticked row; an empty Members gives false.
        /// </summary>
        public bool HasSelections()
        {
            foreach (WrappedSelection<TopicMember> wm in this.Members)
            {
                if (wm.IsSelected)
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Passing false lets a caller test the selection quietly; passing true also posts a
        /// FieldValidationError message, with the prompt in String1 and an empty String2, for the
        /// UI to show.
        /// </summary>
        public bool CanAddMembers(bool sendMessages)
        {
            if (this.HasSelections())
                return true;

            if (sendMessages)
            {
                VVMessages vvm = new VVMessages();
                vvm.String1 = "Please select one or more members to add";
                vvm.String2 = "";

                MessagingCenter.Send<VVMessages>(vvm, VVMEvents.FieldValidationError.ToString());
            }

            return false;

        }
        #endregion //Public Methods

        #region Commands

        public Command AddMemberCmd { get; private set; }

        #endregion //Commands

        #region Private methods

        /// <summary>
        /// Returns MasterProfileIDs in list order, which is the name order set by
        /// LoadPeerTopicMembers; returns an empty list when nothing is ticked.
        /// </summary>
        List<string> GetSelections()
        {

            List<string> selections = new List<string>();

            foreach (WrappedSelection<TopicMember> wtm in this.Members)
            {

                if (wtm.IsSelected)
                    selections.Add(wtm.Item.MasterProfileID);

            }

            return selections;
        }
        private void OnAddMembers(object obj)
        {

            // Validation runs on the calling thread before any task starts, so an empty selection
            // never reaches the host.
            if (!this.CanAddMembers(true))
                return;

            try
            {
                // The task is not awaited, so this method returns at once and the caller learns
                // the outcome only from the message sent at the end.
                Task.Factory.StartNew(() =>
                    {
                        // Created outside the inner try so the catch can write the error into the
                        // same object that is sent afterwards.
                        dtoResult result = new dtoResult();

                        try
                        {
                            //Get the Merged Topic - its is needed for the link...
                            TopicMergedSettings mts = App.CurrentHost.GetMergedTopicByID(App.TopicID);
                            var settings = mts.PublicSettings;

                            // Members is read here from the background thread.
                            var selections = this.GetSelections();

                            //request the host add topic members
                            result = App.CurrentHost.AddTopicMembers(settings, selections.ToArray());

                        }
                        catch (Exception ex)
                        {
                            // Marks result with the error text and lets execution continue to the
                            // message below instead of leaving the task.
                            Logging.LogExceptionSetErrorMessage(log, result, ex, "Unexpected failure.");
                            EH.StdLogException(log, ex);
                        }

                        // Runs on both the success and the failure path, so exactly one
                        // OperationComplete message follows each command that passed validation.
                        VVMessages msg = new VVMessages();
                        msg.DTO = result;
                        //Send vv message of the result to the main thread to process an Alert to user
                        MessagingCenter.Send<VVMessages>(msg, VVMEvents.OperationComplete.ToString());
                        //done

                    }
                );
            }
            catch (Exception ex)
            {
                EH.StdLogException(log, ex);
            }
        }

        /// <summary>
        /// Builds the candidate list: peers not in the topic's channel, minus any without a cached
        /// master profile, sorted by name and all unselected.
        /// </summary>
        public void LoadPeerTopicMembers()
        {
            try
            {
                Members = new ObservableCollection<WrappedSelection<TopicMember>>();

                //Get the Merged Topic - its is needed for the link...
                TopicMergedSettings mts = App.CurrentHost.GetMergedTopicByID(App.TopicID);
                var settings = mts.PublicSettings;

                List<MasterProfileSettings> peers = App.CurrentHost.GetPeersNotInChannel(settings);

                //Get a list of MasterProfiles that are not in the Circle Matching those that can be seen
                //(because the user may not have received it shared yet)
                List<TopicMember> ctList = new List<TopicMember>();

                foreach (MasterProfileSettings peer in peers)
                {
                    // Peers missing from the peer cache are skipped, so Members can be shorter
                    // than peers.
                    var mps = App.CurrentHost.PeerCache.GetMasterProfileByID(peer.MasterProfileID);

                    if (mps != null)
                    {
                        TopicMember topicMember = new TopicMember {
                            Name = mps.MasterProfileDisplayName,
                            Username = mps.MasterProfileUserName,
                            Email = mps.MasterProfileEmail,
                            Phone = mps.MasterProfilePhone,
                            MasterProfileID = mps.MasterProfileID
                        };

                        topicMember.ThumbnailSource = mps.SetImageFromMpfOrDefaultUserImage();

                        ctList.Add(topicMember);

                    }
                }

                // Sorts by Name with string CompareTo; for example, Cy, Ann, Bo becomes Ann, Bo,
                // Cy.
                ctList.Sort((TopicMember tm1, TopicMember tm2) =>
                {
                    return tm1.Name.CompareTo(tm2.Name);
                }
                );

                foreach (TopicMember tm in ctList)
                {
                    // The wrapper copies the thumbnail and name for binding and starts unselected,
                    // so HasSelections is false right after a load.
                    this.Members.Add(
                        new WrappedSelection<TopicMember> {
                            Item = tm,
                            ThumbnailSource = tm.ThumbnailSource,
                            Name = tm.Name,
                            IsSelected = false
                        }
                    );
                }

                //Tell ui update is coming...
                OnPropertyChanged("Members");
            }
            catch (Exception ex)
            {
                // A failure is only logged; Members may already be a new, partly filled
                // collection, and the "Members" change is then not raised.
                EH.StdLogException(log, ex);
            }
            
        }
        #endregion //Private Methods

        #region INotifyPropertyChanged implementation

        // Event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises only when a handler is attached, on whichever thread made the change.
        /// </summary>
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
