/*
 * NetSettingsManager reads and changes Android network settings and reports each outcome as a
 * Result that holds either a NetInfo value or a NetError code with a message. The
 * ConnectivityManager, the WifiManager and the system service named "ethernet" are fetched once in
 * the constructor and shared by the methods. The active network type picks the path. On the Wi-Fi
 * path, addresses come from DhcpInfo and WifiInfo integers that ConvertAddress turns into dotted
 * text. On the wired path, data comes from the LinkProperties and capabilities of the active
 * network, together with a cached NetworkInterface. Changes are made through reflective calls on
 * hidden IpConfiguration objects, or by running the ip tool as a child process.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Java.Util;
using Jalmenex.Base.Android.Extensions;
using Java.Net;
using Java.Lang;

namespace Jalmenex.Base.Android.Net
{
    /// <summary>
    /// Some codes share a value (WIFI_OFF and ETH_INTERFACE_ERROR are both 1004, ETH_OFF and
    /// NET_PROPS_ERROR both 1005), so a numeric comparison cannot tell those pairs apart.
    /// </summary>
    public enum NetError
    {
        /// <summary>
        /// Returned by every Result-producing entry point when the ConnectivityManager reports no
        /// active network.
        /// </summary>
        NET_OFF = 1001,
        NET_INFO_ERROR = 1002,
        /// <summary>
        /// Returned by GetNetWifiInfo when Wi-Fi is disabled or its state is anything other than
        /// Enabled.
        /// </summary>
        WIFI_OFF = 1004,
        ETH_OFF = 1005,
        ETH_INTERFACE_ERROR = 1004,
        NET_PROPS_ERROR = 1005,
        /// <summary>
        /// Wraps any Java or .NET exception raised while reading or writing the Ethernet
        /// configuration; the exception message travels with it.
        /// </summary>
        ETHERNET_ERROR = 1006,
        /// <summary>
        /// Returned when the active link has no addresses, or when the ethernet service yields no
        /// configuration object.
        /// </summary>
        IP_ETHERNET_ERROR = 1007,
        /// <summary>
        /// Wraps any exception from GetNetWifiInfo, including a failed reflective call on the saved
        /// Wi-Fi configuration.
        /// </summary>
        WIFI_ERROR = 1008
    }

    /// <summary>
    /// Every read goes back to the system services on each call. The only cached values are the
    /// service handles and the Ethernet interface.
    /// </summary>
    public sealed class NetSettingsManager : INetSettingsManager
    {
        private readonly Context _context;
        private readonly ConnectivityManager connectivityManager;
        private readonly WifiManager wifiManager;
        /// <summary>
        /// Typed as a plain Java object because no binding is used for this service. Every use
        /// passes it to the Reflection helper.
        /// </summary>
        private readonly global::Java.Lang.Object ethernetManager;

        /// <summary>
        /// The cached wired interface that supplies the reported name and hardware address.
        /// GetNetEthernetInfo is the only other place that assigns it.
        /// </summary>
        internal NetworkInterface EthernetNetworkInterface
        {
            get;
            private set;
        }

        /// <summary>
        /// The "as" casts give null, instead of throwing, when a service is missing or of another
        /// type. Most methods below then dereference these fields without a check.
        /// </summary>
        public NetSettingsManager(Context context)
        {
            _context = context;
            connectivityManager = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
            wifiManager = context.GetSystemService(Context.WifiService) as WifiManager;
            // The ethernet service is looked up by name and kept as a plain Java object; it is
            // only reached through reflection, and it may be null.
            ethernetManager = context.GetSystemService("ethernet");
            // Found once here; GetNetEthernetInfo looks again if no interface was found at
            // construction.
            EthernetNetworkInterface = GetEthernetNetworkInterface();
        }

        public NetworkInfo GetActiveNetworkInfo()
        {
            return connectivityManager.ActiveNetworkInfo;
        }

        /// <summary>
        /// Reads ConnectionInfo directly, without first checking whether Wi-Fi is enabled.
        /// </summary>
        public string GetMacAddres()
        {
            return wifiManager.ConnectionInfo.MacAddress;
        }

        public Result<bool, NetError> IsActiveWifi()
        {
            if (connectivityManager.ActiveNetworkInfo == null)
            {
                return new Result<bool, NetError>(NetError.NET_OFF, string.Empty);
            }

            // Only the active network counts, so Wi-Fi that is on but not the active route reports
            // false.
            return new Result<bool, NetError>(connectivityManager.ActiveNetworkInfo.Type == ConnectivityType.Wifi);
        }

        public Result<INetInfo, NetError> GetNetInfo()
        {
            if (connectivityManager.ActiveNetworkInfo == null)
            {
                return new Result<INetInfo, NetError>(NetError.NET_OFF, string.Empty);
            }

            if (connectivityManager.ActiveNetworkInfo.Type == ConnectivityType.Wifi)
            {
                return GetNetWifiInfo();
            }
            else
            {
                // Any active type other than Wi-Fi, mobile included, is treated as wired.
                return GetNetEthernetInfo();
            }
        }

        /// <summary>
        /// Uses the same type test as GetNetInfo. Every active network that is not Wi-Fi goes to
        /// OpenEthernetSettings, and the result is true either way.
        /// </summary>
        public Result<bool, NetError> OpenSettings(Activity activity)
        {
            if (connectivityManager.ActiveNetworkInfo == null)
            {
                return new Result<bool, NetError>(NetError.NET_OFF, string.Empty);
            }

            if (connectivityManager.ActiveNetworkInfo.Type == ConnectivityType.Wifi)
            {
                OpenWifiSettings(activity);
                return new Result<bool, NetError>(true);
            }
            else
            {
                OpenEthernetSettings(activity);
                return new Result<bool, NetError>(true);
            }
        }


        #region Wifi


        public bool IsWifiEnabled()
        {
            return wifiManager.IsWifiEnabled;
        }

        public WifiInfo GetWifiInfo()
        {
            return wifiManager.ConnectionInfo;
        }

        public DhcpInfo GetDhcpInfo()
        {
            return wifiManager.DhcpInfo;
        }

        public Result<INetInfo, NetError> GetNetWifiInfo()
        {
            try
            {
                // Both the enabled flag and the state are checked, so Wi-Fi that is still turning
                // on or off reports WIFI_OFF.
                if (!wifiManager.IsWifiEnabled)
                {
                    return new Result<INetInfo, NetError>(NetError.WIFI_OFF, string.Empty);
                }

                if (wifiManager.WifiState != WifiState.Enabled)
                {
                    return new Result<INetInfo, NetError>(NetError.WIFI_OFF, string.Empty);
                }

                var wifiInfo = wifiManager.ConnectionInfo;
                // Gateway, DNS servers and the address used for the mask lookup are DhcpInfo
                // integers, with the first octet in the low byte.
                var dhcpInfo = wifiManager.DhcpInfo;

                // A null configuration or a failed reflective call ends up in the catch blocks
                // below and is reported as WIFI_ERROR.
                var method = Reflection.CallMethod(GetCurrentWifiConfiguration(wifiManager), "getIpAssignment");
                // The IpAssignment enum value is turned into its constant name. A case-insensitive
                // match with "STATIC" gives true, and any other name, such as DHCP, gives false.
                var isStatic = method.ToString();
                return new Result<INetInfo, NetError>(new NetInfo(ConnectivityType.Wifi
                                                          , wifiInfo.SSID
                                                          , wifiInfo.MacAddress
                                                          , ConvertAddress(wifiInfo.IpAddress)
                                                          , ConvertAddress(dhcpInfo.Gateway)
                                                          , new string[] { ConvertAddress(dhcpInfo.Dns1), ConvertAddress(dhcpInfo.Dns2) }
                                                          , GetNetMask(dhcpInfo.IpAddress)
                                                          , string.Compare(isStatic, "STATIC", true) == 0
                                                          , wifiInfo.LinkSpeed));

            }
            catch (Java.Lang.Exception e)
            {
                return new Result<INetInfo, NetError>(NetError.WIFI_ERROR, e.Message);
            }
            catch (System.Exception e)
            {
                return new Result<INetInfo, NetError>(NetError.WIFI_ERROR, e.Message);
            }
        }

        public WifiState GetWifiState()
        {
            return wifiManager.WifiState;
        }

        public string GetWifiGateway()
        {

            // The gateway is read from the Wi-Fi DHCP lease, whatever network is active.
            var dhcp = wifiManager.DhcpInfo;
            return ConvertAddress(dhcp.Gateway);
        }

        public int SetWifiIpAddress(string address)
        {
            // Runs the ip tool as a separate process. The arguments are passed as an array, so no
            // shell splits them. A null address becomes an empty argument.
            var process = Runtime.GetRuntime().Exec(new[] { "ip", "addr", "add", address ?? string.Empty, "dev", "wlan0" });
            // Blocks until the process ends and returns its exit code, with zero meaning success.
            return process.WaitFor();
        }

        public void OpenWifiSettings(Activity activity)
        {
            activity.StartActivity(new Intent(global::Android.Provider.Settings.ActionWifiSettings));
        }
        #endregion

        #region Ethernet
        public NetworkInfo GetEthernetNetworkInfo()
        {
            return connectivityManager.GetNetworkInfo(ConnectivityType.Ethernet);
        }

        public Result<INetInfo, NetError> GetNetEthernetInfo()
        {
            // Checks the Network handle instead of ActiveNetworkInfo, then uses the same handle
            // for the link properties and capabilities below.
            if (connectivityManager.ActiveNetwork == null)
            {
                return new Result<INetInfo, NetError>(NetError.NET_OFF, string.Empty);
            }

            try
            {
                // This retry lets an interface that appeared after construction be found later.
                // Once found, it stays cached even if it later goes away.
                if (EthernetNetworkInterface == null)
                {
                    EthernetNetworkInterface = GetEthernetNetworkInterface();
                    if (EthernetNetworkInterface == null)
                    {
                        // No interface whose name contains "eth" was found.
                        return new Result<INetInfo, NetError>(NetError.ETH_INTERFACE_ERROR, string.Empty);
                    }
                }

                var linkProperties = connectivityManager.GetLinkProperties(connectivityManager.ActiveNetwork);
                if (linkProperties == null)
                {
                    return new Result<INetInfo, NetError>(NetError.ETH_OFF, string.Empty);
                }

                var routeList = linkProperties.Routes;
                // The gateway of the default route is used, preferring an IPv4 gateway.
                var defaultRoute = routeList?.FirstOrDefault(r => r.IsDefaultRoute && r.Gateway is Inet4Address)
                                   ?? routeList?.FirstOrDefault(r => r.IsDefaultRoute && r.Gateway != null);
                // Without a default route that has a gateway, the gateway is reported as an empty
                // string.
                var gateway = defaultRoute != null ? defaultRoute.Gateway.HostAddress : string.Empty;

                var dnsList = linkProperties.DnsServers;
                // Exactly two DNS strings are reported. A missing first or second server becomes
                // an empty string, and any servers beyond two are dropped.
                var dns = dnsList != null && dnsList.Any() ? dnsList.First().HostAddress : string.Empty;
                var dns2 = dnsList != null && dnsList.Count > 1 ? dnsList[1].HostAddress : string.Empty;

                var capabilities = connectivityManager.GetNetworkCapabilities(connectivityManager.ActiveNetwork);
                // Missing capabilities count as 0 kbps, which lowers the reported speed.
                var upSpeed = capabilities?.LinkUpstreamBandwidthKbps ?? 0;
                var downSpeed = capabilities?.LinkDownstreamBandwidthKbps ?? 0;

                var linkAddressList = linkProperties.LinkAddresses;
                if (linkAddressList == null || !linkAddressList.Any())
                {
                    return new Result<INetInfo, NetError>(NetError.IP_ETHERNET_ERROR, string.Empty);
                }

                // With several addresses, such as IPv4 and IPv6, the first IPv4 one is reported.
                LinkAddress address = linkAddressList.FirstOrDefault(a => a.Address is Inet4Address) ?? linkAddressList.Last();
                string ipAddress = address.Address.HostAddress;

                var mean = (upSpeed + downSpeed) / 2f;
                // Mean of upstream and downstream divided by 1024. For example, 100000 up and
                // 100000 down gives 97.65, which is then truncated to 97.
                mean /= 1024f;

                var wifiInfo = wifiManager.ConnectionInfo;

                // The same reflective getter that SetEthIpConfiguration reads from and writes back
                // to, so the reported static flag follows the last change made there.
                var ethernetConfigMethod = Reflection.CallMethod(ethernetManager, "getConfiguration");
                if (ethernetConfigMethod == null)
                {
                    return new Result<INetInfo, NetError>(NetError.IP_ETHERNET_ERROR, string.Empty);
                }

                var method = Reflection.CallMethod(ethernetConfigMethod, "getIpAssignment");
                var isStatic = method.ToString();
                // The name and MAC come from the cached interface. The address, gateway and DNS
                // come from the active network's link properties, so the two sources can describe
                // different links.
                return new Result<INetInfo, NetError>(new NetInfo(ConnectivityType.Ethernet
                                                          , EthernetNetworkInterface.Name
                                                          , FormatHardwareAddress(EthernetNetworkInterface.GetHardwareAddress())
                                                          , ipAddress
                                                          , gateway
                                                          , new string[] { dns, dns2 }
                                                          , GetNetMask(address.Address.GetAddress())
                                                          , string.Compare(isStatic, "STATIC", true) == 0
                                                          , (int)mean));
            }
            catch (Java.Lang.Exception e)
            {
                return new Result<INetInfo, NetError>(NetError.ETHERNET_ERROR, e.Message);
            }
            catch (System.Exception e)
            {
                return new Result<INetInfo, NetError>(NetError.ETHERNET_ERROR, e.Message);
            }
        }

        public int SetEthIpAddress(string address)
        {
            // Same as SetWifiIpAddress but on eth0. It blocks until the ip process exits and
            // returns its exit code.
            var process = Runtime.GetRuntime().Exec(new[] { "ip", "addr", "add", address ?? string.Empty, "dev", "eth0" });
            return process.WaitFor();
        }

        public Result<bool, NetError> SetEthDhcp()
        {
            // A null builder means only the assignment changes. Any existing static addresses stay
            // in the configuration object.
            return SetEthIpConfiguration("DHCP", null);
        }

        public Result<bool, NetError> SetEthStaticIp(string ip, string gateway, string mask, string dns)
        {
            // The builder runs inside SetEthIpConfiguration's try block. A bad ip, mask, gateway
            // or dns string therefore comes back as ETHERNET_ERROR instead of throwing.
            // InetAddress.GetByName also accepts host names and resolves them.
            return SetEthIpConfiguration("STATIC", () =>
            {
                var staticIpConfiguration = Reflection.NewInstance("android.net.StaticIpConfiguration");
                var linkAddress = Reflection.NewInstance("android.net.LinkAddress",
                                 new Java.Lang.Class[] {
                                    Java.Lang.Class.ForName("java.net.InetAddress"),
                                    Java.Lang.Class.ForName("java.lang.Integer").GetField("TYPE").Get(null) as Java.Lang.Class}
                                 , new Java.Lang.Object[] { InetAddress.GetByName(ip), CountPrefixLength((Inet4Address)InetAddress.GetByName(mask)) });
                Reflection.SetField(staticIpConfiguration, "ipAddress", linkAddress);
                Reflection.SetField(staticIpConfiguration, "gateway", InetAddress.GetByName(gateway));
                // The fetched list is the field's own list, and only the single dns argument is
                // added to it.
                var dnsServers = Reflection.GetField(staticIpConfiguration, "dnsServers", new ArrayList().Class) as ArrayList;
                dnsServers.Add(InetAddress.GetByName(dns));
                return staticIpConfiguration;
            });
        }

        /// <summary>
        /// The steps run in a fixed order: fetch the current configuration, set the assignment,
        /// attach the static settings if a builder is given, then write the object back. If any
        /// step throws, setConfiguration is never reached.
        /// </summary>
        private Result<bool, NetError> SetEthIpConfiguration(string assignment, System.Func<global::Java.Lang.Object> staticIpConfiguration)
        {
            try
            {
                var config = Reflection.CallMethod(ethernetManager, "getConfiguration");
                var ipAssignment = Reflection.GetEnumValue("android.net.IpConfiguration$IpAssignment", assignment);
                // The parameter type is named as a string, so the hidden method is looked up by
                // its signature at run time.
                Reflection.CallMethod(config, "setIpAssignment", new string[] { "android.net.IpConfiguration$IpAssignment" }, new global::Java.Lang.Object[] { ipAssignment });
                if (staticIpConfiguration != null)
                {
                    // The builder is called only here, after the assignment has been set, so its
                    // objects are created only for a static change.
                    Reflection.CallMethod(config, "setStaticIpConfiguration", new string[] { "android.net.StaticIpConfiguration" }, new global::Java.Lang.Object[] { staticIpConfiguration() });
                }

                // Nothing takes effect until this call writes the modified configuration back to
                // the ethernet service.
                Reflection.CallMethod(ethernetManager, "setConfiguration", new string[] { "android.net.IpConfiguration" }, new global::Java.Lang.Object[] { config });
                return new Result<bool, NetError>(true);
            }
            catch (Java.Lang.Exception e)
            {
                return new Result<bool, NetError>(NetError.ETHERNET_ERROR, e.Message);
            }
            catch (System.Exception e)
            {
                return new Result<bool, NetError>(NetError.ETHERNET_ERROR, e.Message);
            }
        }

        public void OpenEthernetSettings(Activity activity)
        {
        }
        #endregion


        #region Conversion methods

        /// <summary>
        /// Each byte becomes two lowercase hex digits joined by colons; for example, the bytes 0x0A
        /// and 0x1B give "0a:1b". A null array gives an empty string.
        /// </summary>
        private static string FormatHardwareAddress(byte[] hardwareAddress)
        {
            return hardwareAddress == null ? string.Empty : string.Join(":", hardwareAddress.Select(b => b.ToString("x2")));
        }

        private string GetNetMask(int ipAddress)
        {
            // Four bytes hold exactly one int, so the array returned below is the address in octet
            // order.
            var buffer = global::Java.Nio.ByteBuffer.Allocate(4);

            // DhcpInfo stores the first octet in the low byte, so little-endian puts the octets
            // back in address order. For example, 0x0100A8C0 gives 192.168.0.1.
            buffer.Order(global::Java.Nio.ByteOrder.LittleEndian); //need to switch from Network order to allow the int to be converted to bytes correctly.
            var bytes = buffer.PutInt(ipAddress).Array();
            return GetNetMask(bytes);
        }

        private string GetNetMask(byte[] bytes)
        {
            // A 4-byte array gives an IPv4 address and a 16-byte array gives an IPv6 one.
            InetAddress address = InetAddress.GetByAddress(bytes);
            if (address == null)
            {
                return string.Empty;
            }
            NetworkInterface network = NetworkInterface.GetByInetAddress(address);

            if (network == null)
            {
                return string.Empty;
            }
            var interfaceAddresses = network.InterfaceAddresses;
            if (interfaceAddresses != null && interfaceAddresses.Any())
            {
                // The prefix comes from the address that was looked up, or else from the first
                // IPv4 address on the interface.
                var matching = interfaceAddresses.FirstOrDefault(a => address.Equals(a.Address))
                               ?? interfaceAddresses.FirstOrDefault(a => a.Address is Inet4Address)
                               ?? interfaceAddresses.Last();
                // The prefix is the count of leading one-bits, for example 24 for a /24 network.
                short prefix = matching.NetworkPrefixLength;

                // The full octets are filled with 255 and the remaining bits are encoded in one
                // octet. For example, prefix 20 gives 255.255.240.0.
                if (prefix - 24 >= 0)
                {
                    return string.Format("255.255.255.{0}", GetNetMaskByte(prefix - 24));
                }
                else if (prefix - 16 >= 0)
                {
                    return string.Format("255.255.{0}.0", GetNetMaskByte(prefix - 16));
                }
                else if (prefix - 8 >= 0)
                {
                    return string.Format("255.{0}.0.0", GetNetMaskByte(prefix - 8));
                }
                else
                {
                    // Reached only for prefixes below 8. The value passed is then negative and
                    // maps to 0, so the result is 0.0.0.0.
                    return string.Format("{0}.0.0.0", GetNetMaskByte(prefix - 8));
                }
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Maps a count of leading one-bits (0 to 8) to its octet value. Anything out of that range
        /// gives 0.
        /// </summary>
        private byte GetNetMaskByte(int prefix)
        {
            switch (prefix)
            {
                case 8:
                    return 255;
                case 7:
                    return 254;
                case 6:
                    return 252;
                case 5:
                    return 248;
                case 4:
                    return 240;
                case 3:
                    return (224);
                case 2:
                    return (192);
                case 1:
                    return (128);
                case 0:
                    return (0);
                default:
                    return (0);
            }

        }

        #endregion

        #region Ethernet

        /// <summary>
        /// The result is the last non-loopback address from InetAddresses. If there is none, it is
        /// the last InterfaceAddresses entry, because the second loop overwrites the first. With no
        /// addresses at all, it is an empty string. It needs EthernetNetworkInterface to be set.
        /// </summary>
        private string GetEthernetIpAddress()
        {
            var ip = string.Empty;
            foreach (var address in EthernetNetworkInterface.InterfaceAddresses)
            {
                ip = address.Address.HostAddress;
            }

            for (var enumIpAdd = EthernetNetworkInterface.InetAddresses; enumIpAdd.HasMoreElements;)
            {
                var inetAddress = enumIpAdd.NextElement() as InetAddress;
                if (!inetAddress.IsLoopbackAddress)
                {
                    ip = inetAddress.HostAddress;
                }
            }

            return ip;
        }

        /// <summary>
        /// Keeps the broadcast of the last interface address that has one. IPv6 entries report no
        /// broadcast, so an interface with only IPv6 addresses gives an empty string.
        /// </summary>
        private string GetEthernetBroadcastAddress()
        {
            var broadCastIP = string.Empty;

            foreach (var address in EthernetNetworkInterface.InterfaceAddresses)
            {
                if (address.Broadcast != null)
                {
                    broadCastIP = address.Broadcast.HostAddress;
                }
            }

            return broadCastIP;
        }

        /// <summary>
        /// Returns the first interface whose name contains "eth", or null if there is none.
        /// </summary>
        private NetworkInterface GetEthernetNetworkInterface()
        {
            // Interfaces are checked in the order the system lists them, and the first match wins.
            for (var interfaces = NetworkInterface.NetworkInterfaces; interfaces.HasMoreElements;)
            {
                var networkInterface = interfaces.NextElement() as NetworkInterface;
                if (networkInterface.Name.Contains("eth"))
                {
                    return networkInterface;
                }
            }

            return null;
        }

        private WifiConfiguration GetCurrentWifiConfiguration(WifiManager manager)
        {
            // A disabled Wi-Fi returns null before ConfiguredNetworks is read. GetNetWifiInfo then
            // fails in its reflective call and reports WIFI_ERROR.
            if (!manager.IsWifiEnabled)
            {
                return null;
            }

            var connectionInfo = manager.ConnectionInfo;
            // Matches the saved network by its id against the current connection. Returns null
            // when nothing matches.
            foreach (WifiConfiguration existingConfig in manager.ConfiguredNetworks)
            {
                // NetworkId links the live connection to its saved configuration. When there is no
                // connection, the id does not match a saved entry and the loop ends with null.
                if (existingConfig.NetworkId == connectionInfo.NetworkId)
                {
                    return existingConfig;
                }
            }

            return null;
        }

        /// <summary>
        /// The low byte is the first octet. For example, 0x0101A8C0 gives 192.168.1.1. Masking with
        /// 0xFF after the shift keeps negative inputs in the range 0 to 255.
        /// </summary>
        private string ConvertAddress(int address)
        {
            int first = address & 0xFF;
            int snd = (address >> 8) & 0xFF;
            int third = (address >> 16) & 0xFF;
            int final = (address >> 24) & 0xFF;
            return string.Format("{0}.{1}.{2}.{3}", first, snd, third, final);
        }
        #endregion

        /// <summary>
        /// Reads the state of the active network, of every known network and of the Ethernet
        /// network into locals. It also adds a fixed address to wlan0 through SetWifiIpAddress, so
        /// calling it changes the interface.
        /// </summary>
        public void Test()
        {
            var activeNetworkInfo = GetActiveNetworkInfo();
            var state = activeNetworkInfo.GetState();
            var detailedState = activeNetworkInfo.GetDetailedState();
            var subType = activeNetworkInfo.Subtype;
            var type = activeNetworkInfo.Type;
            var extraInfo = activeNetworkInfo.ExtraInfo;
            var proxy = connectivityManager.DefaultProxy;
            foreach (var network in connectivityManager.GetAllNetworks())
            {
                var info = connectivityManager.GetNetworkInfo(network);
                detailedState = info.GetDetailedState();
                state = info.GetState();
                subType = info.Subtype;
                type = info.Type;
            }

            var ethInfo = GetEthernetNetworkInfo();
            var available = ethInfo.IsAvailable;
            detailedState = ethInfo.GetDetailedState();
            state = ethInfo.GetState();
            type = ethInfo.Type;
            extraInfo = ethInfo.ExtraInfo;

            SetWifiIpAddress("192.168.0.108");
            var config = GetCurrentWifiConfiguration(wifiManager);
        }

        /// <summary>
        /// Works on a WifiConfiguration: it sets STATIC assignment, builds a StaticIpConfiguration
        /// from the given address, prefix, gateway and DNS, attaches it, and pushes it through the
        /// WifiManager.
        /// </summary>
        private static void SetStaticIpConfiguration(WifiManager manager, WifiConfiguration config, InetAddress ipAddress, int prefixLength, InetAddress gateway, InetAddress[] dns)
        {
            // First set up how to configure an IP for the current network.
            var ipAssignment = Reflection.GetEnumValue("android.net.IpConfiguration$IpAssignment", "STATIC");
            Reflection.CallMethod(config, "setIpAssignment", new string[]
            {
              "android.net.IpConfiguration$IpAssignment"
            }, new global::Java.Lang.Object[]
            {
              ipAssignment
            });

            // Then set properties on a new "StaticIpConfiguration" that only needs to have what should be
            // changed on top of whatever the current configuration is.
            var staticIpConfiguration = Reflection.NewInstance("android.net.StaticIpConfiguration");
            // The prefix length is passed as the primitive int parameter of the LinkAddress
            // constructor, which is located through Integer.TYPE.
            var linkAddress = Reflection.NewInstance("android.net.LinkAddress",
                             new Java.Lang.Class[] {
                                ipAddress.Class,
                                Java.Lang.Class.ForName("java.lang.Integer").GetField("TYPE").Get(null) as Java.Lang.Class}
                             , new Java.Lang.Object[] { ipAddress, prefixLength });
            Reflection.SetField(staticIpConfiguration, "ipAddress", linkAddress);
            Reflection.SetField(staticIpConfiguration, "gateway", gateway);
            // With a null or empty dns array, the method returns here. In that case the static
            // configuration is never attached to config and the manager is never called.
            if (dns == null || dns.Length < 1)
            {
                return;
            }
            // The list obtained here is the same object held in the field, so changes to it change
            // the configuration.
            var dnsServers = Reflection.GetField(staticIpConfiguration, "dnsServers", new ArrayList().Class) as ArrayList;
            // Clearing first removes any servers the new object already holds, so only the given
            // entries remain.
            dnsServers.Clear();

            // The attach, update and reconnect steps sit inside the loop. With two servers they
            // run twice, and the first pass applies a list holding only the first server.
            for (int i = 0; i < dns.Length; i++)
            {
                dnsServers.Add(dns[i]);
                // And finally, apply the configuration back on the actual WifiConfiguration, save and re-connect.
                Reflection.CallMethod(config, "setStaticIpConfiguration", new string[]
                {
                  "android.net.StaticIpConfiguration"
                }, new global::Java.Lang.Object[]
                {
                  staticIpConfiguration
                });
                // UpdateNetwork returns -1 on failure. Only on success is the network saved and
                // reconnected, so a failed update leaves the current connection as it was.
                if (!(manager.UpdateNetwork(config) == -1))
                {
                    manager.Disconnect();
                    manager.SaveConfiguration();
                    manager.EnableNetwork(config.NetworkId, true);
                    manager.Reconnect();
                }
            }
        }

        private static short CountPrefixLength(Inet4Address mask)
        {
            short count = 0;
            byte[] address = mask.GetAddress();
            for (int byteIndex = 0; byteIndex < address.Length; ++byteIndex)
            {
                byte value = address[byteIndex];
                for (int bit = 0; bit < 8; ++bit)
                {
                    // The shift binds tighter than the AND, so this tests a single bit of value.
                    // For example, the octet 240 sets bits 4 to 7 and adds 4.
                    if ((value & 1 << bit) != 0)
                        ++count;
                }
            }
            return count;
        }
    }
}
