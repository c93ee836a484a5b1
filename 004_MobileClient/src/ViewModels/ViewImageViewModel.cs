/*
 * Turns an image file path into an ImageSource for display and tells bindings of both when the
 * path is set.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace MobileClient.ViewModels
{
    /// <summary>
    /// An image file shown whole.
    /// </summary>
    public class ViewImageViewModel : INotifyPropertyChanged
    {
        string m_imageFile;

        public string ImageFile
        {
            get { return m_imageFile; }
            set
            {
                m_imageFile = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageFile)));
                // Image is derived from the path, so it is announced too.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Image)));
            }
        }

        public ImageSource Image
        {
            // A null or empty path gives no image; otherwise a new file source is built on every
            // read.
            get { return string.IsNullOrEmpty(m_imageFile) ? null : ImageSource.FromFile(m_imageFile); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
