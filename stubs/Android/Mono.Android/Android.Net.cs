// Stand-in for Mono.Android's Android.Net and Android.Net.Wifi (Android is the host and is not on this
// machine): the connectivity and Wi-Fi managers report what the host sets on them (no network and Wi-Fi off
// by default); the Wi-Fi configuration calls the code makes are recorded in WifiManager.Requests. The Ethernet
// manager (the hidden "ethernet" service, reached by Java reflection) keeps the IP configuration set on it and,
// for a static one, gives the active Ethernet network that address, gateway and DNS (a DHCP lease is the host's).
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Net;

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9,
    }

    /// <summary>The networks the host declares; <see cref="ActiveNetwork"/> is null (no network) by default.</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager()
        {
        }

        public Network ActiveNetwork { get; set; }

        public List<Network> Networks { get; } = new List<Network>();

        public ProxyInfo DefaultProxy { get; set; }

        public NetworkInfo ActiveNetworkInfo => ActiveNetwork?.Info;

        public Network[] GetAllNetworks() => Networks.ToArray();

        public NetworkInfo GetNetworkInfo(Network network) => network?.Info;

        public NetworkInfo GetNetworkInfo(ConnectivityType networkType) =>
            Networks.Select(n => n.Info).FirstOrDefault(i => i != null && i.Type == networkType);

        public LinkProperties GetLinkProperties(Network network) => network?.LinkProperties;

        public NetworkCapabilities GetNetworkCapabilities(Network network) => network?.Capabilities;
    }

    /// <summary>A network as the host declares it: its info, link properties and capabilities.</summary>
    public class Network : Java.Lang.Object
    {
        public NetworkInfo Info { get; set; }

        public LinkProperties LinkProperties { get; set; }

        public NetworkCapabilities Capabilities { get; set; }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public NetworkInfo(ConnectivityType type)
        {
            Type = type;
        }

        public ConnectivityType Type { get; }

        public int Subtype { get; set; }

        public string ExtraInfo { get; set; }

        public bool IsAvailable { get; set; } = true;

        public State CurrentState { get; set; } = State.Connected;

        public DetailedState CurrentDetailedState { get; set; } = DetailedState.Connected;

        public State GetState() => CurrentState;

        public DetailedState GetDetailedState() => CurrentDetailedState;

        public sealed class State : Java.Lang.Object
        {
            public static readonly State Connected = new State("CONNECTED");
            public static readonly State Disconnected = new State("DISCONNECTED");

            private readonly string name;

            private State(string name)
            {
                this.name = name;
            }

            public override string ToString() => name;
        }

        public sealed class DetailedState : Java.Lang.Object
        {
            public static readonly DetailedState Connected = new DetailedState("CONNECTED");
            public static readonly DetailedState Disconnected = new DetailedState("DISCONNECTED");

            private readonly string name;

            private DetailedState(string name)
            {
                this.name = name;
            }

            public override string ToString() => name;
        }
    }

    public class LinkProperties : Java.Lang.Object
    {
        public IList<RouteInfo> Routes { get; set; } = new List<RouteInfo>();

        public IList<InetAddress> DnsServers { get; set; } = new List<InetAddress>();

        public IList<LinkAddress> LinkAddresses { get; set; } = new List<LinkAddress>();
    }

    public class RouteInfo : Java.Lang.Object
    {
        public RouteInfo(InetAddress gateway)
        {
            Gateway = gateway;
        }

        public InetAddress Gateway { get; }

        /// <summary>A route made from a gateway alone is the default route, as on the device.</summary>
        public bool IsDefaultRoute => true;
    }

    [Android.Runtime.Register("android.net.LinkAddress")]
    public class LinkAddress : Java.Lang.Object
    {
        public LinkAddress(InetAddress address, int prefixLength)
        {
            Address = address;
            PrefixLength = prefixLength;
        }

        public InetAddress Address { get; }

        public int PrefixLength { get; }
    }

    public class NetworkCapabilities : Java.Lang.Object
    {
        public int LinkUpstreamBandwidthKbps { get; set; }

        public int LinkDownstreamBandwidthKbps { get; set; }
    }

    public class ProxyInfo : Java.Lang.Object
    {
    }

    /// <summary>
    /// android.net.EthernetManager (hidden API): getConfiguration gives a copy of the configuration the host or
    /// setConfiguration set. A static configuration becomes the active Ethernet network's address, gateway and DNS at once.
    /// </summary>
    public sealed class EthernetManager : Java.Lang.Object
    {
        internal EthernetManager()
        {
        }

        public IpConfiguration Configuration { get; set; } = new IpConfiguration();

        [Android.Runtime.Register("getConfiguration")]
        public IpConfiguration GetConfiguration() => new IpConfiguration { IpAssignment = Configuration.IpAssignment, StaticIpConfiguration = Configuration.StaticIpConfiguration };

        [Android.Runtime.Register("setConfiguration")]
        public void SetConfiguration(IpConfiguration configuration)
        {
            Configuration = configuration;
            var network = ((ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService)).ActiveNetwork;
            var address = configuration.StaticIpConfiguration;
            if (configuration.IpAssignment == "STATIC" && address != null && network?.Info?.Type == ConnectivityType.Ethernet)
            {
                network.LinkProperties = new LinkProperties
                {
                    LinkAddresses = { address.IpAddress },
                    Routes = { new RouteInfo(address.Gateway) },
                    DnsServers = address.DnsServers.Items.Cast<InetAddress>().ToList(),
                };
            }
        }
    }

    /// <summary>android.net.IpConfiguration (hidden API): the IP assignment, "DHCP" (the default) or "STATIC", and the static configuration.</summary>
    [Android.Runtime.Register("android.net.IpConfiguration")]
    public sealed class IpConfiguration : Java.Lang.Object
    {
        public string IpAssignment { get; set; } = "DHCP";

        public StaticIpConfiguration StaticIpConfiguration { get; set; }

        [Android.Runtime.Register("getIpAssignment")]
        public Java.Lang.Object GetIpAssignment() => new Java.Lang.BoxedValue(IpAssignment);

        [Android.Runtime.Register("setIpAssignment")]
        public void SetIpAssignment(IpAssignmentEnum ipAssignment) => IpAssignment = ipAssignment.ToString();

        [Android.Runtime.Register("setStaticIpConfiguration")]
        public void SetStaticIpConfiguration(StaticIpConfiguration staticIpConfiguration) => StaticIpConfiguration = staticIpConfiguration;

        [Android.Runtime.Register("android.net.IpConfiguration$IpAssignment")]
        public sealed class IpAssignmentEnum : Java.Lang.Enum
        {
            public static readonly IpAssignmentEnum Static = new IpAssignmentEnum("STATIC");
            public static readonly IpAssignmentEnum Dhcp = new IpAssignmentEnum("DHCP");

            private IpAssignmentEnum(string name) : base(name)
            {
            }
        }
    }

    /// <summary>android.net.StaticIpConfiguration (hidden API): its public fields.</summary>
    [Android.Runtime.Register("android.net.StaticIpConfiguration")]
    public sealed class StaticIpConfiguration : Java.Lang.Object
    {
        [Android.Runtime.Register("ipAddress")]
        public LinkAddress IpAddress;

        [Android.Runtime.Register("gateway")]
        public InetAddress Gateway;

        [Android.Runtime.Register("dnsServers")]
        public Java.Util.ArrayList DnsServers = new Java.Util.ArrayList();
    }

    /// <summary>Addresses as ints with the first octet in the low byte, as on a device.</summary>
    public class DhcpInfo : Java.Lang.Object
    {
        public int IpAddress;
        public int Gateway;
        public int Netmask;
        public int Dns1;
        public int Dns2;
    }
}

namespace Android.Net.Wifi
{
    public enum WifiState
    {
        Disabling = 0,
        Disabled = 1,
        Enabling = 2,
        Enabled = 3,
        Unknown = 4,
    }

    /// <summary>
    /// Wi-Fi as the host sets it (off by default). UpdateNetwork, Disconnect, SaveConfiguration, EnableNetwork
    /// and Reconnect are recorded in <see cref="Requests"/> ("UpdateNetwork 3", "EnableNetwork 3 True"...).
    /// </summary>
    public class WifiManager : Java.Lang.Object
    {
        private readonly List<string> requests = new List<string>();

        internal WifiManager()
        {
        }

        public bool IsWifiEnabled { get; set; }

        public WifiState WifiState { get; set; } = WifiState.Disabled;

        public WifiInfo ConnectionInfo { get; set; } = new WifiInfo();

        public DhcpInfo DhcpInfo { get; set; } = new DhcpInfo();

        public IList<WifiConfiguration> ConfiguredNetworks { get; set; } = new List<WifiConfiguration>();

        public IReadOnlyList<string> Requests
        {
            get
            {
                lock (requests)
                {
                    return requests.ToArray();
                }
            }
        }

        public int UpdateNetwork(WifiConfiguration config)
        {
            Record($"UpdateNetwork {config.NetworkId}");
            return config.NetworkId;
        }

        public bool Disconnect() => Record("Disconnect");

        public bool SaveConfiguration() => Record("SaveConfiguration");

        public bool EnableNetwork(int netId, bool attemptConnect) => Record($"EnableNetwork {netId} {attemptConnect}");

        public bool Reconnect() => Record("Reconnect");

        private bool Record(string request)
        {
            lock (requests)
            {
                requests.Add(request);
            }

            return true;
        }
    }

    public class WifiInfo : Java.Lang.Object
    {
        public string MacAddress { get; set; } = "02:00:00:00:00:00";

        public string SSID { get; set; } = "<unknown ssid>";

        public int IpAddress { get; set; }

        public int LinkSpeed { get; set; }

        public int NetworkId { get; set; } = -1;
    }

    public class WifiConfiguration : Java.Lang.Object
    {
        public int NetworkId = -1;
    }
}
