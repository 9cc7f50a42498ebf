/*
 * Describes one network connection's settings through a read-only interface, backed by an internal
 * class whose values are fixed when it is constructed.
 */
using System;
using Android.Net;

namespace Jalmenex.Base.Android.Net
{
    /// <summary>
    /// Only getters are exposed, so code holding an instance cannot change it.
    /// </summary>
    public interface INetInfo
    {
        ConnectivityType Type{ get; }

        string Ssid { get; }

        string MacAddress { get; }

        string Ip { get; }

        string Gateway { get; }

        /// <summary>
        /// String here is System.String, the same type as string.
        /// </summary>
        String[] Dns { get; }

        string Mask { get; }

        bool IsStatic { get; }

        int LinkSpeed { get;}
    }

    /// <summary>
    /// Every setter is private, and the constructor is the only code that assigns them.
    /// </summary>
    internal class NetInfo : INetInfo
    {
        public ConnectivityType Type
        {
            get;
            private set;
        }

        public string Ssid
        {
            get;
            private set;
        }

        public string MacAddress
        {
            get;
            private set;
        }

        public string Ip
        {
            get;
            private set;
        }

        public string Gateway
        {
            get;
            private set;
        }

        public string[] Dns
        {
            get;
            private set;
        }

        public string Mask
        {
            get;
            private set;
        }

        public bool IsStatic
        {
            get;
            private set;
        }

        public int LinkSpeed
        {
            get;
            private set;
        }

        /// <summary>
        /// Stores each argument as given, with no checks. Dns keeps the caller's array reference,
        /// so later edits to that array show through.
        /// </summary>
        internal NetInfo(ConnectivityType type, string ssid, string macAddress, string ip, string gateway, string[] dns, string mask, bool isStatic, int linkSpeed)
        {
            Type = type;
            Ssid = ssid;
            MacAddress = macAddress;
            Ip = ip;
            Gateway = gateway;
            Dns = dns;
            Mask = mask;
            IsStatic = isStatic;
            LinkSpeed = linkSpeed;
        }
    }
}
