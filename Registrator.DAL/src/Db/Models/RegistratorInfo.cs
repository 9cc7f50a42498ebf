/*
 * Carries identifying details of the registrator unit. Serial number, MAC and version are fixed at
 * construction, while the time stamp and device name can change.
 */
using SQLite;
using System;

namespace Registrator.DAL.Db.Models
{
    public class RegistratorInfo : IRegistratorInfo
    {
        public long DateTime { get; set; }

        public string SerialNumber {get;}

        public string Mac { get; }

        public string Version { get; }

        public string DeviceName { get; set; }

        public RegistratorInfo(long dateTime, string serialNumber, string mac, string version, string deviceName) {
            DateTime = dateTime;
            SerialNumber = serialNumber;
            Mac = mac;
            Version = version;
            DeviceName = deviceName;
        }
        /// <summary>
        /// The System. prefix is needed because the DateTime property hides the type name. Today
        /// gives local midnight, not the current time.
        /// </summary>
        public RegistratorInfo(string serialNumber, string mac, string version, string deviceName):this(System.DateTime.Today.Ticks,serialNumber, mac, version, deviceName) { }

    }
}
