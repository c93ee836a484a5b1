using System.ComponentModel;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// An item offered in a list with a switch to choose it.
    /// </summary>
    public class WrappedSelection<T> : INotifyPropertyChanged
    {
        bool _isSelected;

        public T Item { get; set; }

        public string Name { get; set; }

        public ImageSource ThumbnailSource { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
