/*
 * Backs the topic creation page: Name is bound to the entry, and CreateTopicCmd checks it and then
 * asks the current host to create the topic on a background task. One TopicCreateAttemptComplete
 * message always goes out on the main thread with the host's AppID. This holds on success, on
 * failure, and when an exception was folded into the result.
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
    /// A new topic in the current circle; TopicCreateAttemptComplete carries the engine's result.
    /// </summary>
    public class CreateTopicViewModel : INotifyPropertyChanged
    {
        static IPALog m_log;
        static IPALog log
        {
            get
            {
                // Created on first use and kept for the class.
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }

        string _name = string.Empty;

        public CreateTopicViewModel()
        {
            CreateTopicCmd = new Command(OnCreateTopic);
        }

        public Command CreateTopicCmd { get; private set; }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        /// <summary>
        /// A blank or whitespace-only name fails. With sendMessages true the page also gets a
        /// FieldValidationError naming the NAME field; with false the check is quiet.
        /// </summary>
        public bool CanCreateTopic(bool sendMessages)
        {
            if (!string.IsNullOrWhiteSpace(Name))
                return true;

            if (sendMessages)
                MessagingCenter.Send(new VVMessages { String1 = "Please enter a topic name", String2 = "NAME" }, VVMEvents.FieldValidationError.ToString());
            return false;
        }

        void OnCreateTopic(object obj)
        {
            if (!CanCreateTopic(true))
                return;

            // Trimmed before sending, so "  Team " is created as "Team".
            string name = Name.Trim();
            // Taken before the task starts, so the result is reported for the host that was
            // current at the tap.
            var host = App.CurrentHost;
            Task.Factory.StartNew(() =>
            {
                dtoResult result = new dtoResult();
                try
                {
                    result = host.CreateTopic(name);
                }
                catch (Exception ex)
                {
                    Logging.LogExceptionSetErrorMessage(log, result, ex, "Unexpected failure.");
                }

                // On the main thread, so it comes after the page has put up its popup for this tap.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new VVMessages { DTO = result, AppID = host.AppID }, VVMEvents.TopicCreateAttemptComplete.ToString()));
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
