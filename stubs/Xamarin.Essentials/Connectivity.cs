// Stands in for Xamarin.Essentials.Connectivity and its event arguments: the host raises
// ConnectivityChanged when the network setup changes.
using System;

namespace Xamarin.Essentials
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public static class Connectivity
    {
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Host side: tells the subscribers that the network changed.
        /// </summary>
        public static void RaiseConnectivityChanged()
        {
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs());
        }
    }
}
