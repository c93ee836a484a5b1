using MessagesPCL;
using PAClientShared;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MobileClient.Messages;
using Xamarin.Forms;


namespace MobileClient.ViewModels
{
    /// <summary>
    /// Collects a name, email and phone number and sends an invitation to the circle selected
    /// through AppID.
    /// </summary>
    class CreateDeviceInviteViewModel : INotifyPropertyChanged
    {
        PrivAppHost m_host;
        
        static IPALog m_log;
        static IPALog log
        {
            get
            {
                if (m_log == null)
                    m_log = PAClientShared.Logging.GetClassLogger("");
                return m_log;
            }
        }

        string m_appID;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Init the view model with empty inputs for creating an invitation.
        /// </summary>
        public CreateDeviceInviteViewModel()
        {
            // CanSend is always true, so the button stays enabled and SendInvite does the
            // checking.
            Send = new Command((x) => SendInvite(x), (x) => CanSend(x));
            Name = String.Empty;
            Email = string.Empty;
            PhoneNumber = string.Empty;
            // New invitations carry the sender's master profile ID by default.
            IsJoin = true;
        }

        /// <summary>
        /// Give the view model the appID of the circle
        /// </summary>
        public string AppID
        {
            get { return m_appID; }
            set
            {
                m_appID = value;
                // Looks up the host for the new ID. AppID must be set before SendInvite, which
                // reads m_host.
                m_host = ClientShared.Instance.PrivApps[AppID];
            }
        }
        public Command Send { get; private set; }

        /// <summary>
        /// If true the invitation carries the current user's master profile ID
        /// </summary>
        bool _isJoin;

        public bool IsJoin
        {
            get { return _isJoin; }
            set
            {
                _isJoin = value;
                // The view shows InviteTypeText, which depends on this flag.
                OnPropertyChanged("InviteTypeText");
            }
        }

        public string InviteTypeText
        {
            get { return IsJoin ? "Invite another of your devices" : "Invite a person"; }
        }

        string _name;
        
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Name for the invitation
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
                // Makes the command query CanSend again after the input changes.
                Send.ChangeCanExecute();
            }
        }

        string _email;

        /// <summary>
        /// Invite contact.  Must be an email address for outside circle invites
        /// </summary>
        public string Email
        {
            get { return _email; }
            set
            {
                _email = value;
                OnPropertyChanged("Email");
                Send.ChangeCanExecute();
            }
        }

        /// <summary>
        /// True if the invitation has been sent.  Used to show the progress spinner in the send button.
        /// </summary>
        public bool SendInProgress { get; set; }

        /// <summary>
        /// Notify the binding context that that something has changed
        /// </summary>
        /// <param name="propertyName"></param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// The send command is always enabled; the inputs are checked when sending.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanSend(object obj)
        {
            return true;
        }

        /// <summary>
        /// Checks run in order (name present, email present, email valid), and each failure sends
        /// one validation message with an empty field tag.
        /// </summary>
        public bool CanSendInvite(bool sendMessages)
        {
            if (String.IsNullOrEmpty(Name) == true)
            {
                var m = new VVMessages { String1 = "Please enter a name", String2 = "" };
                MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                return false;
            }
            if (String.IsNullOrEmpty(Email) == true)
            {
                var m = new VVMessages { String1 = "Please enter an email address", String2 = "" };
                MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                return false;
            }
            if (UsefulFunctions.IsValidEmail(Email) == false)
            {
                var m = new VVMessages { String1 = "Email is invalid", String2 = "" };
                MessagingCenter.Send(m, VVMEvents.FieldValidationError.ToString());
                return false;
            }
            return true;
        }



        /// <summary>
        /// Sending is done.  Clear all the fields for the next invitation.
        /// </summary>
        void ClearFields()
        {
            // Called from a task continuation. The setters raise change notifications bound to the
            // UI, so the update is posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    Name = "";
                    Email = "";
                    PhoneNumber = "";
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            });
        }

        /// <summary>
        /// Send out an invitation.  Disable the UI and show the progress spinner.  Create an async,
        /// send the result to the ui which will close the dialog.  Clear all the input fields.  Call
        /// PrivateApp and post the result.
        /// </summary>
        /// <param name="obj"></param>
        void SendInvite(object obj)
        {
            // Validation failures show no message here, because false is passed.
            if (CanSendInvite(false) == false)
                return;

            // Validation has already required an email, so SendEmail is true for every invite
            // built here.
            dtoInvite invite = new dtoInvite
            {
                CircleID = m_host.AppID,
                CircleName = m_host.Settings.DisplayName,
                InviteeName = Name,
                EmailAddress = Email,
                SMSNumber = PhoneNumber,
                SendEmail = String.IsNullOrEmpty(Email) ? false : true
            };

            // If the master profile lookup throws, the error is logged and the invite is sent
            // without MasterID.
            if (IsJoin)
            {
                try
                {
                    MasterProfileSettings owner = m_host.PeerCache.GetMasterProfileCurrentUser();
                    invite.MasterID = owner.MasterProfileID;
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            }
            Task sendTask;
            // Pre-set so the continuation posts a non-null result even when SendInvite throws.
            dtoResult result = new dtoResult();
            sendTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    SendInProgress = true;
                    OnPropertyChanged("SendInProgress");
                    result = m_host.SendInvite(invite);
                }
                catch (Exception ex)
                {
                    EH.StdLogException(log, ex);
                }
            });
            // Runs after success or failure. It clears the inputs, turns the spinner off and posts
            // the result, which the view uses to close the dialog.
            sendTask.ContinueWith((Task task) =>
            {
                ClearFields();
                SendInProgress = false;
                // Queued after ClearFields, so a receiver sees the fields cleared.
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(new VVMessages { DTO = result }, VVMEvents.OperationComplete.ToString()));
                OnPropertyChanged("SendInProgress");
            });
        }
    }
}
