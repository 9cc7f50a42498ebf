using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Jalmenex.Base;
using Jalmenex.Base.Android.Net;
using Registrator.UI.Services;
using Xamarin.Essentials;

namespace Registrator.Droid.Services
{
    /// <summary>
    /// Exposes network state as NetInfo and raises SettingsChanged whenever connectivity changes.
    /// </summary>
    public class NetworkService : INetworkService
    {
        INetSettingsManager _netSettingsManager;


        public NetInfo NetInfo => Convert(_netSettingsManager.GetNetInfo());

        public event EventHandler<NetInfo> SettingsChanged;

        public NetworkService(INetSettingsManager netSettingsManager)
        {
            _netSettingsManager = netSettingsManager;
            // The handler is attached for the lifetime of this instance and is never removed.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }


        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            SettingsChanged?.Invoke(this, Convert(_netSettingsManager.GetNetInfo()));
        }

        /// <summary>
        /// Switches Ethernet to automatic addressing (enable), waits three seconds and returns whether it was
        /// applied; the new lease arrives through the connectivity change. Turning DHCP off changes nothing by
        /// itself: Set applies the static configuration.
        /// </summary>
        public async Task<bool> Dhcp(bool enable)
        {
            var applied = enable && !_netSettingsManager.SetEthDhcp().IsError;
            await Task.Delay(3000);
            return applied;
        }

        /// <summary>
        /// Gives Ethernet the static address, mask, gateway and DNS, waits three seconds, raises SettingsChanged
        /// with the state read back and returns whether the configuration was applied.
        /// </summary>
        public async Task<bool> Set(string ip, string gateway, string mask, string dns)
        {
            var applied = !_netSettingsManager.SetEthStaticIp(ip, gateway, mask, dns).IsError;
            await Task.Delay(3000);
            SettingsChanged?.Invoke(this, Convert(_netSettingsManager.GetNetInfo()));
            return applied;
        }

        /// <summary>
        /// On error, every address comes back as an empty string and only the MAC address survives
        /// when Data is present. The fourth field is only the first DNS entry, or null if there is
        /// none.
        /// </summary>
        NetInfo Convert(Result<INetInfo, NetError> result)
        {
            if (result.IsError)
            {
                var mac = result.Data?.MacAddress ?? "";

                return new NetInfo("", "", "", "", true, mac);
            }
            else
            {
                var net = result.Data;

                return new NetInfo(net.Ip, net.Gateway, net.Mask, net.Dns.FirstOrDefault(), !net.IsStatic, net.MacAddress);
            }
        }

        public void ShowNetworkSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionWirelessSettings);

            var t = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>();

            // No intent is started when there is no current top activity.
            if (t?.Activity != null)
            {
                t.Activity.StartActivity(intent);
            }

        }
    }
}
