/*
 * Holds the name of the file whose comments a page shows and tells bindings when that name
 * changes.
 */
using System.ComponentModel;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// The file whose comments the page shows.
    /// </summary>
    public class FileLevelCommentsViewModel : INotifyPropertyChanged
    {
        string m_fileName;

        /// <summary>
        /// Setting FileMapID raises no PropertyChanged, so a binding keeps whatever value it read
        /// first.
        /// </summary>
        public string FileMapID { get; set; }

        public string FileName
        {
            get { return m_fileName; }
            set
            {
                m_fileName = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FileName)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
