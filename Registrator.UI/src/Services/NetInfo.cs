/*
 * Carries one adapter's IP, gateway, mask, DNS, DHCP flag and MAC, all set through the
 * constructor; only MAC can be changed afterwards.
 */
using System.Net.NetworkInformation;

namespace Registrator.UI.Services
{
    public class NetInfo
    {
        public string Ip { get; }
        public string Gateway { get; }
        public string Mask { get; }
        public string DNS { get; }
        public bool DhcpEnabled { get; }
        public string MAC { get; set; }

        public NetInfo(string ip, string gtw, string mask, string dns, bool dhcp_enabled, string mac)
        {
            Ip = ip;
            Gateway = gtw;
            Mask = mask;
            DNS = dns;
            DhcpEnabled = dhcp_enabled;
            MAC = mac;
        }
    }
}
