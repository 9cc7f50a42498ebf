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
    public interface INetSettingsManager
    {
        /// <summary>
        /// Method that gets the active <see cref="NetworkInfo"/>
        /// </summary>
        /// <returns>the active <see cref="NetworkInfo"/></returns>
        NetworkInfo GetActiveNetworkInfo();

        /// <summary>
        /// Reads the MAC from the Wi-Fi connection info, even when the active network is wired.
        /// </summary>
        string GetMacAddres();

        /// <summary>
        /// Method that states if is wifi
        /// </summary>
        /// <returns>If is wifi</returns>
        Result<bool, NetError> IsActiveWifi();

        /// <summary>
        /// Returns NET_OFF when no network is active. Otherwise it returns the Wi-Fi or wired
        /// details, chosen by the active network type.
        /// </summary>
        Result<INetInfo, NetError> GetNetInfo();

        /// <summary>
        /// Returns NET_OFF when there is no active network, otherwise true once the matching
        /// settings screen is requested.
        /// </summary>
        Result<bool, NetError> OpenSettings(Activity activity);

        #region Wifi

        /// <summary>
        /// Method that states if wifi is enabled
        /// </summary>
        /// <returns>Wifi state</returns>
        bool IsWifiEnabled();

        /// <summary>
        /// Get the wifi info
        /// </summary>
        /// <returns>the wifi info</returns>
        WifiInfo GetWifiInfo();

        DhcpInfo GetDhcpInfo();

        Result<INetInfo, NetError> GetNetWifiInfo();

        /// <summary>
        /// Adds the address to wlan0 with the ip tool and returns that process's exit code.
        /// </summary>
        int SetWifiIpAddress(string address);

        void OpenWifiSettings(Activity activity);

        #endregion

        #region Ethernet

        NetworkInfo GetEthernetNetworkInfo();

        Result<INetInfo, NetError> GetNetEthernetInfo();

        /// <summary>
        /// Adds the address to eth0 with the ip tool and returns that process's exit code.
        /// </summary>
        int SetEthIpAddress(string address);

        /// <summary>
        /// Switches the Ethernet IP configuration to DHCP through the hidden EthernetManager API.
        /// </summary>
        Result<bool, NetError> SetEthDhcp();

        /// <summary>
        /// Gives the Ethernet IP configuration the static address, mask, gateway and DNS through the
        /// hidden EthernetManager API.
        /// </summary>
        Result<bool, NetError> SetEthStaticIp(string ip, string gateway, string mask, string dns);

        void OpenEthernetSettings(Activity activity);

        #endregion
    }
}
