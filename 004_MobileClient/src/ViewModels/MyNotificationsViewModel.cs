using System.ComponentModel;
using MobileClient.Messages;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The keywords that a message must hold to notify on the phone and on a computer; the device
    /// keeps them in its settings.
    /// </summary>
    public class MyNotificationsViewModel : INotifyPropertyChanged
    {
        string _mobileKeyword, _computerKeyword;

        public MyNotificationsViewModel()
        {
            _mobileKeyword = FendaDorConfig.Settings?.MobileKeyword ?? string.Empty;
            _computerKeyword = FendaDorConfig.Settings?.ComputerKeyword ?? string.Empty;
        }

        public string MobileKeyword
        {
            get { return _mobileKeyword; }
            set { _mobileKeyword = value; OnPropertyChanged(nameof(MobileKeyword)); }
        }

        public string ComputerKeyword
        {
            get { return _computerKeyword; }
            set { _computerKeyword = value; OnPropertyChanged(nameof(ComputerKeyword)); }
        }

        /// <summary>
        /// Each keyword is one word; the first fault is told as FieldValidationError naming its field.
        /// Keywords that pass are kept.
        /// </summary>
        public bool ValidateFields()
        {
            string mobile = (MobileKeyword ?? string.Empty).Trim(), computer = (ComputerKeyword ?? string.Empty).Trim();
            if (mobile.Contains(" "))
            {
                MessagingCenter.Send(new VVMessages { String1 = "The phone keyword must be one word", String2 = "MOBILEKEYWORD" }, VVMEvents.FieldValidationError.ToString());
                return false;
            }
            if (computer.Contains(" "))
            {
                MessagingCenter.Send(new VVMessages { String1 = "The computer keyword must be one word", String2 = "COMPUTERKEYWORD" }, VVMEvents.FieldValidationError.ToString());
                return false;
            }

            FendaDorConfig.Settings.MobileKeyword = mobile;
            FendaDorConfig.Settings.ComputerKeyword = computer;
            FendaDorConfig.Settings.Save();
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
