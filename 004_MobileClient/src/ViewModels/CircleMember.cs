/*
 * Bindable record for one member row. Name, username, email, phone and thumbnail each raise
 * PropertyChanged when set, so a displayed row follows later edits. MasterProfileID is a plain
 * auto-property that raises nothing; it is the key used for host calls such as removing the
 * member.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Xamarin.Forms;


namespace MobileClient.ViewModels
{
    public class CircleMember : INotifyPropertyChanged
    {

        #region Binding Properties

        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        private string _Username;
        public string Username
        {
            get
            {
                return _Username;
            }
            set
            {
                _Username = value;
                OnPropertyChanged("Username");
            }
        }

        private string _Email;
        public string Email
        {
            get
            {
                return _Email;
            }
            set
            {
                _Email = value;
                OnPropertyChanged("Email");
            }
        }

        private string _Phone;
        public string Phone
        {
            get
            {
                return _Phone;
            }
            set
            {
                _Phone = value;
                OnPropertyChanged("Phone");
            }
        }

        /// <summary>
        /// Backing field for ThumbnailSource; only that property's setter changes it.
        /// </summary>
        ImageSource imageSource;
        public ImageSource ThumbnailSource
        {
            get
            {
                return imageSource;
            }

            set
            {
                imageSource = value;
                OnPropertyChanged("ThumbnailSource");
            }
        }


        public String MasterProfileID
        {
            get;
            set;
        }

        // Event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers run on whichever thread sets the property, and nothing is raised when no
        /// handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion //Binding Properties

    }
}
