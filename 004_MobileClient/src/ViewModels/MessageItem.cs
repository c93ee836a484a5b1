using System;
using System.ComponentModel;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// One message as ViewMessage shows it: who sent it, where and when, and its text.
    /// </summary>
    public class MessageItem : INotifyPropertyChanged
    {
        public string CircleName { get; set; }

        public string TopicName { get; set; }

        public string FromName { get; set; }

        public DateTime SentUTC { get; set; }

        public string Text { get; set; }

        public string SentText
        {
            get { return SentUTC.ToLocalTime().ToString("g"); }
        }

        /// <summary>
        /// Takes the other item's values, so a page bound to this one shows them.
        /// </summary>
        public void Load(MessageItem mi)
        {
            CircleName = mi.CircleName;
            TopicName = mi.TopicName;
            FromName = mi.FromName;
            SentUTC = mi.SentUTC;
            Text = mi.Text;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
