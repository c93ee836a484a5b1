using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The codes of an invite, and the join with them. JoinEnabled tells the page whether a tap on
    /// Join goes ahead; the outcome comes as JoinCircleResult with the engine's dtoResult.
    /// </summary>
    public class JoinCircleViewModel : INotifyPropertyChanged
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

        string _inviteCode = string.Empty;
        string _authCode = string.Empty;
        string _authCodeSMS = string.Empty;
        bool _joining;

        public JoinCircleViewModel()
        {
            JoinCmd = new Command(OnJoin);
        }

        public Command JoinCmd { get; private set; }

        public string InviteCode
        {
            get { return _inviteCode; }
            set { _inviteCode = value; OnPropertyChanged(nameof(InviteCode)); OnPropertyChanged(nameof(JoinEnabled)); }
        }

        public string AuthCode
        {
            get { return _authCode; }
            set { _authCode = value; OnPropertyChanged(nameof(AuthCode)); OnPropertyChanged(nameof(JoinEnabled)); }
        }

        /// <summary>
        /// Only when the invite was texted to a phone too.
        /// </summary>
        public string AuthCodeSMS
        {
            get { return _authCodeSMS; }
            set { _authCodeSMS = value; OnPropertyChanged(nameof(AuthCodeSMS)); OnPropertyChanged(nameof(JoinEnabled)); }
        }

        public bool JoinEnabled
        {
            get { return !_joining && CanJoin(false); }
        }

        /// <summary>
        /// The first field that fails is named in a FieldValidationError when sendMessages is true.
        /// </summary>
        public bool CanJoin(bool sendMessages)
        {
            if (string.IsNullOrWhiteSpace(InviteCode))
                return Refuse(sendMessages, "Please enter the invite code", "INVITECODE");
            if (string.IsNullOrWhiteSpace(AuthCode))
                return Refuse(sendMessages, "Please enter the auth code", "AUTHCODE");
            if (!string.IsNullOrWhiteSpace(AuthCodeSMS) && !AuthCodeSMS.Trim().All(char.IsDigit))
                return Refuse(sendMessages, "The SMS code is made of digits only", "AUTHCODESMS");
            return true;
        }

        static bool Refuse(bool sendMessages, string text, string field)
        {
            if (sendMessages)
                MessagingCenter.Send(new VVMessages { String1 = text, String2 = field }, VVMEvents.FieldValidationError.ToString());
            return false;
        }

        void OnJoin(object obj)
        {
            if (_joining || !CanJoin(true))
                return;

            string inviteCode = InviteCode.Trim();
            string authCode = AuthCode.Trim();
            string smsCode = (AuthCodeSMS ?? "").Trim();
            Task.Factory.StartNew(() =>
            {
                _joining = true;
                dtoResult result = new dtoResult();
                try
                {
                    PrivAppHost host = null;
                    result = PrivAppHost.JoinCircle(inviteCode, authCode, smsCode, ref host);
                }
                catch (Exception ex)
                {
                    Logging.LogExceptionSetErrorMessage(log, result, ex, "Unexpected failure.");
                }
                _joining = false;

                // Sent on the main thread, so it comes after the page has put up its popup for this tap.
                Device.BeginInvokeOnMainThread(() =>
                {
                    OnPropertyChanged(nameof(JoinEnabled));
                    MessagingCenter.Send(new VVMessages { DTO = result }, VVMEvents.JoinCircleResult.ToString());
                });
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
