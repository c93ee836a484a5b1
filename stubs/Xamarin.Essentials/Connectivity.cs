// Stand-in for Xamarin.Essentials Connectivity: this machine is taken as online, so the change event is never raised.
using System;

namespace Xamarin.Essentials
{
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

#pragma warning disable CS0067
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
#pragma warning restore CS0067
    }

    public enum NetworkAccess
    {
        Internet,
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
    }
}
