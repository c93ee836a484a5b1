// Stand-in for Xamarin.Essentials Connectivity: the phone stand-in sets NetworkAccess (its offline and
// online commands), which raises the change event; this machine's network itself is not cut.
using System;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        static NetworkAccess _networkAccess = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess
        {
            get => _networkAccess;
            set
            {
                _networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs());
            }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public enum NetworkAccess
    {
        None,
        Internet,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
    }
}
