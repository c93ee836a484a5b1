/*
 * Holds the type and comment of a feedback ticket bound to a page, and sends the ticket when
 * SendCmd runs. OnSend checks the comment with CanSendTicket, copies AppID, the trimmed comment
 * and the type, then calls ClientShared.Instance.SendFeedbackTicket on a worker thread. Whatever
 * happens there, the page learns the outcome from one OperationComplete message sent on the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// A feedback ticket (its type and a comment) sent to the support service from the circle AppID.
    /// </summary>
    public class GiveFeedbackViewModel : INotifyPropertyChanged
    {
        static IPALog m_log;
        /// <summary>
        /// Created on first use, then shared by every instance.
        /// </summary>
        static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = Logging.GetClassLogger("");
                return m_log;
            }
        }

        string _comment = string.Empty;
        /// <summary>
        /// Starts at 0, so a ticket is a Problem until the user picks another type.
        /// </summary>
        int _selectedTicketType;

        public GiveFeedbackViewModel()
        {
            SendCmd = new Command(OnSend);
        }

        public string AppID { get; set; }

        public Command SendCmd { get; private set; }

        /// <summary>
        /// The ticket types offered, by the number the ticket carries.
        /// </summary>
        public Dictionary<int, string> TicketTypes { get; } = new Dictionary<int, string>
        {
            { 0, "Problem" },
            { 1, "Suggestion" },
            { 2, "Question" },
        };

        public int SelectedTicketType
        {
            get { return _selectedTicketType; }
            set { _selectedTicketType = value; OnPropertyChanged(nameof(SelectedTicketType)); }
        }

        public string Comment
        {
            get { return _comment; }
            set { _comment = value; OnPropertyChanged(nameof(Comment)); }
        }

        /// <summary>
        /// A ticket needs a comment; with sendMessages the missing one is told as FieldValidationError.
        /// </summary>
        public bool CanSendTicket(bool sendMessages)
        {
            // A comment of only spaces counts as missing, so "   " fails.
            if (string.IsNullOrWhiteSpace(Comment))
            {
                if (sendMessages)
                    MessagingCenter.Send(new VVMessages { String1 = "Please enter a comment", String2 = "COMMENT" }, VVMEvents.FieldValidationError.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Records the ticket through the engine, then sends OperationComplete with the result.
        /// </summary>
        void OnSend(object obj)
        {
            if (!CanSendTicket(true))
                return;

            // Read on the calling thread before the task starts, so edits made while sending do
            // not change the ticket.
            string appID = AppID, text = Comment.Trim();
            int ticketType = SelectedTicketType;
            Task.Factory.StartNew(() =>
            {
                // Result starts false, so a throw below still leaves an outcome to report.
                dtoResult result = new dtoResult();
                try
                {
                    result = ClientShared.Instance.SendFeedbackTicket(appID, ticketType, text);
                }
                catch (Exception ex)
                {
                    Logging.LogExceptionSetErrorMessage(log, result, ex, "Unexpected failure.");
                }

                // Sent on success and on failure alike, so each send that passes the comment check
                // gets exactly one OperationComplete.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new VVMessages { DTO = result }, VVMEvents.OperationComplete.ToString()));
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
