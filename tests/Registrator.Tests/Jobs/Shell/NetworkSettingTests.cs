using System.Linq;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Java.Net;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace Registrator.Tests.Jobs.Shell
{
    /// <summary>The network settings (NetworkSetting; NetworkService and NetSettingsManager on the device's network).</summary>
    [Collection("App")]
    public class NetworkSettingTests
    {
        private const string Mac = "02:00:5e:10:00:17";
        private readonly AppFixture app;

        public NetworkSettingTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// The screen shows the device's current Ethernet settings. A static address, mask, gateway and DNS are saved
        /// to the device's Ethernet configuration behind a wait dialog and read back; DHCP is saved and the new lease
        /// read back when the network changes; an invalid address is refused, or fails on the device, with nothing
        /// changed.
        /// </summary>
        [Fact]
        public void ShowsEthernetSettings_SavesStaticAndDhcp_RefusesInvalidAddress()
        {
            var main = app.MainScreen();
            // The app takes the first interface named eth* as the Ethernet one and the mask from the interface holding
            // the address, so the device's Ethernet address is the host's own.
            var eth = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Name.Contains("eth"));
            var ip = eth?.GetIPProperties().UnicastAddresses.Select(u => u.Address).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            Assert.True(ip != null, "the host has an eth* interface with an IPv4 address");
            // The MAC shown is the Ethernet interface's own, not the Wi-Fi adapter's.
            var ethMac = string.Join(":", eth.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("x2")));
            var connectivity = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            var wifi = (WifiManager)Application.Context.GetSystemService(Context.WifiService);
            var ethernet = (EthernetManager)Application.Context.GetSystemService("ethernet");
            var (network, mac, configuration) = (connectivity.ActiveNetwork, wifi.ConnectionInfo.MacAddress, ethernet.Configuration);
            connectivity.ActiveNetwork = Lease(ip, "192.0.2.1", "192.0.2.53");
            wifi.ConnectionInfo.MacAddress = Mac;
            try
            {
                var screen = app.Next<NetworkSettingViewModel>(() => AppFixture.Tap(main.OpenNetworkSettingCommand));
                Assert.Equal((true, ip.ToString(), "192.0.2.1", "192.0.2.53", ethMac),
                    (screen.IsDhcp, screen.IpAddress.Value, screen.GateWay.Value, screen.DNS.Value, screen.MacAddress));
                Assert.StartsWith("255.", screen.Mask.Value);

                screen.IsDhcp = false;
                screen.IpAddress.Value = "10.0.0.7";
                screen.Mask.Value = "255.255.255.0";
                screen.GateWay.Value = "10.0.0.1";
                screen.DNS.Value = "10.0.0.2";
                var wait = app.Next<DialogProgressViewModel>(() => AppFixture.Tap(screen.SaveCommand));
                Assert.Equal("Ждите", wait.TitleDialog);
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(wait), "static settings read back");
                Assert.Equal(("10.0.0.7", "10.0.0.1", "10.0.0.2"), Device(connectivity));
                Assert.Equal((false, "10.0.0.7", "255.255.255.0", "10.0.0.1", "10.0.0.2"),
                    (screen.IsDhcp, screen.IpAddress.Value, screen.Mask.Value, screen.GateWay.Value, screen.DNS.Value));
                Assert.Equal("STATIC", ethernet.Configuration.IpAssignment);

                screen.IsDhcp = true;
                wait = app.Next<DialogProgressViewModel>(() => AppFixture.Tap(screen.SaveCommand));
                AppFixture.WaitUntil(() => ethernet.Configuration.IpAssignment == "DHCP", "DHCP saved");
                connectivity.ActiveNetwork = Lease(ip, "192.0.2.254", "192.0.2.254");
                Connectivity.RaiseConnectivityChanged();
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(wait), "DHCP lease read back");
                Assert.Equal((true, ip.ToString(), "192.0.2.254", "192.0.2.254"), (screen.IsDhcp, screen.IpAddress.Value, screen.GateWay.Value, screen.DNS.Value));

                screen.IsDhcp = false;
                screen.IpAddress.Value = "10.0.0";
                Assert.Equal((false, "Недопустимый формат"), (screen.IpAddress.IsValid, screen.IpAddress.ErrorMessage));
                AppFixture.Tap(screen.SaveCommand);
                app.WaitForShown<MessageDialogViewModel>(vm => vm.Message == "Введены недопустимые параметры").ButtonClick();
                Assert.Equal(("DHCP", ip.ToString()), (ethernet.Configuration.IpAssignment, Device(connectivity).Item1));

                // An address the rule lets through but the device can't take: the save fails and DHCP is read back.
                screen.IpAddress.Value = "172.16.300.1";
                wait = app.Next<DialogProgressViewModel>(() => AppFixture.Tap(screen.SaveCommand));
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(wait), "settings read back");
                Assert.Equal(("DHCP", true, ip.ToString()), (ethernet.Configuration.IpAssignment, screen.IsDhcp, Device(connectivity).Item1));

                AppFixture.Tap(screen.BackCommand);
                AppFixture.WaitUntil(() => !app.ShownViewModels.Contains(screen), "back on the main screen");
            }
            finally
            {
                connectivity.ActiveNetwork = network;
                wifi.ConnectionInfo.MacAddress = mac;
                ethernet.Configuration = configuration;
                app.CloseDialogs();
            }
        }

        /// <summary>An Ethernet network as the device reports it: the address, the default route's gateway and a DNS server.</summary>
        private static Network Lease(System.Net.IPAddress ip, string gateway, string dns) => new Network
        {
            Info = new NetworkInfo(ConnectivityType.Ethernet),
            Capabilities = new NetworkCapabilities { LinkUpstreamBandwidthKbps = 100000, LinkDownstreamBandwidthKbps = 100000 },
            LinkProperties = new LinkProperties
            {
                LinkAddresses = { new LinkAddress(InetAddress.GetByAddress(ip.GetAddressBytes()), 24) },
                Routes = { new RouteInfo(Address(gateway)) },
                DnsServers = { Address(dns) },
            },
        };

        private static InetAddress Address(string ip) => InetAddress.GetByAddress(System.Net.IPAddress.Parse(ip).GetAddressBytes());

        private static (string, string, string) Device(ConnectivityManager connectivity)
        {
            var link = connectivity.ActiveNetwork.LinkProperties;
            return (link.LinkAddresses.Last().Address.HostAddress, link.Routes.Last().Gateway.HostAddress, link.DnsServers.First().HostAddress);
        }

    }
}
