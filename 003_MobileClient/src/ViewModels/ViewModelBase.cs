/*
 * Base for view models. OnPropertyChanged raises PropertyChanged and uses the caller's member name
 * when no property name is passed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MobileClient.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
