using System;
using System.ComponentModel;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// A sound or video file to play.
    /// </summary>
    public class ViewMediaViewModel : INotifyPropertyChanged
    {
        Uri m_mediaFilePath;
        string m_mediaFileStr;

        public Uri MediaFilePath
        {
            get { return m_mediaFilePath; }
            set { m_mediaFilePath = value; OnPropertyChanged(nameof(MediaFilePath)); }
        }

        /// <summary>
        /// The file's address as the video view takes it.
        /// </summary>
        public string MediaFileStr
        {
            get { return m_mediaFileStr; }
            set { m_mediaFileStr = value; OnPropertyChanged(nameof(MediaFileStr)); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
