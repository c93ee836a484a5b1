/*
 * Edits a circle's name and description. Setting AppID picks the host from ClientShared and fills
 * both fields from its settings. SaveCmd sends them to the host's UpdateCircleSettings on a
 * background task. Only a failure is shown here, as an error toast, and exceptions are caught and
 * folded into that failed result.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using PAClientShared;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// A circle's name and description, saved to every device of the circle; the change comes back
    /// as CircleSettingsChanged.
    /// </summary>
    public class EditCircleViewModel : INotifyPropertyChanged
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

        PrivAppHost m_host;
        string m_appID;
        string _name = string.Empty;
        string _description = string.Empty;

        public EditCircleViewModel()
        {
            SaveCmd = new Command(OnSave);
        }

        public Command SaveCmd { get; private set; }

        public string AppID
        {
            get { return m_appID; }
            set
            {
                m_appID = value;
                // The host is kept for SaveCmd, which uses the one chosen by the latest AppID.
                m_host = ClientShared.Instance.PrivApps[value];
                // These setters raise PropertyChanged, so the page shows the stored values.
                Name = m_host.Settings.DisplayName;
                Description = m_host.Settings.Description;
            }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; OnPropertyChanged(nameof(Name)); }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged(nameof(Description)); }
        }

        void OnSave(object obj)
        {
            var host = m_host;
            // Copied at the tap, so typing during the save does not change what is sent.
            string name = Name, description = Description;
            Task.Factory.StartNew(() =>
            {
                dtoResult result = new dtoResult();
                try
                {
                    // Name and description are sent as typed, with no trimming or blank check
                    // here.
                    result = host.UpdateCircleSettings(name, description);
                }
                catch (Exception ex)
                {
                    Logging.LogExceptionSetErrorMessage(log, result, ex, "Unexpected failure.");
                }

                // A successful save shows nothing from this view model.
                if (!result.Result)
                    Device.BeginInvokeOnMainThread(() => DependencyService.Get<IMessage>().LongAlertError(result.MessageText));
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
