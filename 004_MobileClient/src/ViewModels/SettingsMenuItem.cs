using System.Windows.Input;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// A row of the settings page: tapping it runs Command with Parameter.
    /// </summary>
    public class SettingsMenuItem
    {
        public string Name { get; set; }

        public ICommand Command { get; set; }

        public string Parameter { get; set; }
    }
}
