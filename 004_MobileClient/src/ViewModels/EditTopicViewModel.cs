/*
 * Renames a topic of the current circle. Setting TopicID fills Name from the host's merged topic,
 * and SaveCmd checks the name and then asks the current host to rename the topic on a background
 * task. One TopicUpdated message, with the result and the host's AppID, always follows a save that
 * passed the check, even when the call threw.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// A new name for a topic of the current circle; TopicUpdated carries the engine's result.
    /// </summary>
    public class EditTopicViewModel : INotifyPropertyChanged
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

        string m_topicID;
        string _name = string.Empty;

        public EditTopicViewModel()
        {
            SaveCmd = new Command(OnSave);
        }

        public Command SaveCmd { get; private set; }

        /// <summary>
        /// The topic to rename; its name is shown to edit.
        /// </summary>
        public string TopicID
        {
            get { return m_topicID; }
            set
            {
                m_topicID = value;
                // With no current host or no topic of that id, Name starts empty, so a save is
                // refused until a name is typed.
                Name = App.CurrentHost?.GetMergedTopicByID(value)?.PrivateSettings.Name ?? string.Empty;
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        /// <summary>
        /// Same rule as topic creation: blank names fail, and sendMessages decides whether the page
        /// is told.
        /// </summary>
        public bool CanSaveTopic(bool sendMessages)
        {
            if (!string.IsNullOrWhiteSpace(Name))
                return true;

            if (sendMessages)
                MessagingCenter.Send(new VVMessages { String1 = "Please enter a topic name", String2 = "NAME" }, VVMEvents.FieldValidationError.ToString());
            return false;
        }

        void OnSave(object obj)
        {
            if (!CanSaveTopic(true))
                return;

            // Name is trimmed and both values are copied at the tap, so later edits do not change
            // what is renamed.
            string name = Name.Trim();
            string topicID = m_topicID;
            var host = App.CurrentHost;
            Task.Factory.StartNew(() =>
            {
                // Starts as a fresh result so the catch has one to fill.
                dtoResult result = new dtoResult();
                try
                {
                    result = host.RenameTopic(topicID, name);
                }
                catch (Exception ex)
                {
                    Logging.LogExceptionSetErrorMessage(log, result, ex, "Unexpected failure.");
                }

                // On the main thread, so it comes after the page has put up its popup for this tap.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new VVMessages { DTO = result, AppID = host.AppID }, VVMEvents.TopicUpdated.ToString()));
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
