/*
 * Builds the settings screen's two menus, Settings and Support, as observable lists of items that
 * all share one launch command. Each item's parameter is a VVMEvents name; running the command
 * publishes it through MessagingCenter under the MenuSelected key, leaving navigation to whoever
 * subscribes.
 */
using System;
using MobileClient.Messages;
using Newtonsoft.Json;
using PAClientShared;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    public class SettingsViewModel
    {
        private static IPALog m_log;
        /// <summary>
        /// Creates the class logger on first use and caches it in the static field, so every
        /// instance shares one.
        /// </summary>
        static IPALog log
        {
            get
            {
                if (m_log == null)
                {
                    m_log = Logging.GetClassLogger("");

                }
                return m_log;
            }
        }
        public ObservableCollection<SettingsMenuItem> SettingsItems { get; } = new ObservableCollection<SettingsMenuItem>();

        public ObservableCollection<SettingsMenuItem> SupportItems { get; } = new ObservableCollection<SettingsMenuItem>();


        public SettingsViewModel()
        {
            SettingsItems.Add(new SettingsMenuItem() { Name = "Profile", Command = LaunchCommand, Parameter = VVMEvents.EDITPROFILE.ToString() });
            SettingsItems.Add(new SettingsMenuItem() { Name = "My Notifications", Command = LaunchCommand, Parameter = VVMEvents.MYNOTIFICATIONS.ToString() });


            // Troubleshooting is offered only when the log yields recent text; a null or empty
            // result omits it.
            string recentLogEntries = log.GetMoreRecentEntries(5 * 1024, 40000);
            if (!string.IsNullOrEmpty(recentLogEntries))
            {
                SupportItems.Add(new SettingsMenuItem() { Name = "Troubleshooting", Command = LaunchCommand, Parameter = VVMEvents.TROUBLESHOOTING.ToString() });
            }

            SupportItems.Add(new SettingsMenuItem() { Name = "Send Feedback", Command = LaunchCommand, Parameter = VVMEvents.GIVEFEEDBACK.ToString() });

  
        }
        public string BuildNo {
            get => "Build: " + ClientShared.Instance.PlatformSpecificHandler.GetBuildNumber();
        }

        ICommand launchCommand;
        /// <summary>
        /// Created once on first read and cached, so every menu item built in the constructor holds
        /// the same command.
        /// </summary>
        public ICommand LaunchCommand =>
            launchCommand ?? (launchCommand = new Command<string>(async (t) => await ExecuteLaunchAsync(t)));

        async Task ExecuteLaunchAsync(string arg)
        {
            MessagingCenter.Send(new VVMessages() { String1 = arg }, VVMEvents.MenuSelected.ToString());
        }


    }
}
