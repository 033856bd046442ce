// Stand-in for Xam.Plugin.Connectivity: CrossConnectivity.Current is never null and reports the
// machine's network state from System.Net.NetworkInformation.
using System;
using System.Net.NetworkInformation;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new Connectivity();

        class Connectivity : IConnectivity
        {
            public Connectivity()
            {
                NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
                    ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsAvailable });
            }

            /// <summary>
            /// True when any interface other than loopback or tunnel is up; the plugin on Android
            /// asks ConnectivityManager instead.
            /// </summary>
            public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

            public event ConnectivityChangedEventHandler ConnectivityChanged;
        }
    }
}
