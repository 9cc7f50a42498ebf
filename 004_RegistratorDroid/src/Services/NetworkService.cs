using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Jalmenex.Base;
using Jalmenex.Base.Android;
using Jalmenex.Base.Android.Net;
using Java.Net;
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
            var applied = enable && Configure("DHCP", null);
            await Task.Delay(3000);
            return applied;
        }

        /// <summary>
        /// Gives Ethernet the static address, mask, gateway and DNS, waits three seconds, raises SettingsChanged
        /// with the state read back and returns whether the configuration was applied.
        /// </summary>
        public async Task<bool> Set(string ip, string gateway, string mask, string dns)
        {
            var applied = Configure("STATIC", () => StaticConfiguration(ip, gateway, mask, dns));
            await Task.Delay(3000);
            SettingsChanged?.Invoke(this, Convert(_netSettingsManager.GetNetInfo()));
            return applied;
        }

        // The Ethernet configuration of the hidden EthernetManager API, where NetSettingsManager reads the IP assignment.
        bool Configure(string ipAssignment, Func<Java.Lang.Object> staticConfiguration)
        {
            try
            {
                var ethernetManager = Application.Context.GetSystemService("ethernet");
                var configuration = Reflection.CallMethod(ethernetManager, "getConfiguration");
                Reflection.CallMethod(configuration, "setIpAssignment", new[] { "android.net.IpConfiguration$IpAssignment" },
                    new[] { Reflection.GetEnumValue("android.net.IpConfiguration$IpAssignment", ipAssignment) });
                if (staticConfiguration != null)
                {
                    Reflection.CallMethod(configuration, "setStaticIpConfiguration", new[] { "android.net.StaticIpConfiguration" }, new[] { staticConfiguration() });
                }

                Reflection.CallMethod(ethernetManager, "setConfiguration", new[] { "android.net.IpConfiguration" }, new[] { configuration });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static Java.Lang.Object StaticConfiguration(string ip, string gateway, string mask, string dns)
        {
            var prefixLength = InetAddress.GetByName(mask).GetAddress().Sum(b => System.Convert.ToString(b, 2).Count(bit => bit == '1'));
            var configuration = Reflection.NewInstance("android.net.StaticIpConfiguration");
            Reflection.SetField(configuration, "ipAddress", Reflection.NewInstance("android.net.LinkAddress",
                new[] { Java.Lang.Class.ForName("java.net.InetAddress"), Java.Lang.Class.ForName("java.lang.Integer").GetField("TYPE").Get(null) as Java.Lang.Class },
                new Java.Lang.Object[] { InetAddress.GetByName(ip), prefixLength }));
            Reflection.SetField(configuration, "gateway", InetAddress.GetByName(gateway));
            ((Java.Util.ArrayList)Reflection.GetField(configuration, "dnsServers")).Add(InetAddress.GetByName(dns));
            return configuration;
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
