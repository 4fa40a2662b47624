// Stand-in for the Xam.Plugin.Connectivity package (not served by the NuGet registry):
// only the members the app calls, answering from this machine's real network state.
using System;
using System.Net.NetworkInformation;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public static class CrossConnectivity
    {
        static readonly Lazy<IConnectivity> m_current = new Lazy<IConnectivity>(() => new MachineConnectivity());
        public static IConnectivity Current => m_current.Value;

        class MachineConnectivity : IConnectivity
        {
            public MachineConnectivity()
            {
                NetworkChange.NetworkAvailabilityChanged += (s, e) =>
                    ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = e.IsAvailable });
            }

            /// <summary>
            /// True when any non-loopback, non-tunnel interface is up; the plugin on Android asks
            /// the device's connectivity service instead.
            /// </summary>
            public bool IsConnected => NetworkInterface.GetIsNetworkAvailable();

            public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
        }
    }
}
