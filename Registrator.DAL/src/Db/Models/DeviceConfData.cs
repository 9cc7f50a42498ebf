/*
 * Describes one device's connection settings as a configuration row that serializes to JSON with
 * snake_case keys and also maps to a SQLite table. Devices are built with or without an explicit
 * id, copied from another IDeviceConfData, compared field by field with IsEqual, and overwritten
 * in place with Set. Soft deletion uses two fields: MarkForDeletion flags the row, and
 * DeleteDateTime holds a time in ticks. The id-taking constructor stamps DeleteDateTime with the
 * current local time when the row starts marked, and with 0 otherwise.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace Registrator.DAL.Db.Models
{
    public class DeviceConfData : BaseIntConfData, IDeviceConfData
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("protocol")]
        public int Protocol { get; set; }
        /// <summary>
        /// The JSON key is "interface_port" while the property is Interface, matching the
        /// constructor parameter interfacePort.
        /// </summary>
        [JsonProperty("interface_port")]
        public int Interface { get; set; }
        [JsonProperty("template_code")]
        public string TemplateCode { get; set; }
        [JsonProperty("address")]
        public int Address { get; set; }
        [JsonProperty("tcp_address")]
        public string TcpAddress { get; set; }
        [JsonProperty("tcp_port")]
        public int TcpPort { get; set; }
        [JsonProperty("serial_speed")]
        public int SerialSpeed { get; set; }
        [JsonProperty("serial_setup")]
        public int SerialSetup { get; set; }
        [JsonProperty("read_timeout")]
        public int ReadTimeout { get; set; }
        [JsonProperty("write_timeout")]
        public int WriteTimeout { get; set; }
        [JsonProperty("allow_packet_read")]
        public bool AllowPacketRead { get; set; }
        /// <summary>
        /// CreateDateTime is stored and copied exactly as given; no constructor fills it from the
        /// clock.
        /// </summary>
        [JsonProperty("create_date_time")]
        public long CreateDateTime { get; set; }
        [JsonProperty("mark_for_deletion")]
        public bool MarkForDeletion { get; set; }
        /// <summary>
        /// The constructors leave DeleteDateTime at 0 while the row is not marked. Set copies
        /// whatever the source holds, marked or not.
        /// </summary>
        [JsonProperty("delete_date_time")]
        public long DeleteDateTime { get; set; }

        public DeviceConfData() : base() {

        }

        /// <summary>
        /// The copy goes through the full constructor, then takes MarkForDeletion and
        /// DeleteDateTime from the source.
        /// </summary>
        public DeviceConfData(IDeviceConfData deviceData) : 
            this (
           deviceData.Id,
           deviceData.Name,
           deviceData.TcpAddress,
           deviceData.TcpPort,
           deviceData.Protocol,
           deviceData.Interface,
           deviceData.TemplateCode,
           deviceData.Address,
           deviceData.SerialSpeed,
           deviceData.SerialSetup,
           deviceData.ReadTimeout,
           deviceData.WriteTimeout,
           deviceData.AllowPacketRead,
           deviceData.CreateDateTime
           )
        {
            // These two lines are needed because the chained constructor uses its default
            // markForDeletion of false and so sets DeleteDateTime to 0. Without them, a copy of a
            // deleted device would come back unmarked.
            MarkForDeletion = deviceData.MarkForDeletion;
            DeleteDateTime = deviceData.DeleteDateTime;
        }

        /// <summary>
        /// The parameters run tcpAddress and tcpPort before protocol and interfacePort, unlike the
        /// property order, so positional calls must follow this list. Id goes to the base
        /// constructor.
        /// </summary>
        public DeviceConfData(int id, string name, string tcpAddress, int tcpPort, int protocol, int interfacePort, string templateCode, int address, int serialSpeed, int serialSetup, int readTimeout, int writeTimeout, bool allowPacketRead, long createDateTime, bool markForDeletion = false) : base(id)
        {
            Name = name;
            TcpAddress = tcpAddress;
            TcpPort = tcpPort;
            Protocol = protocol;
            Interface = interfacePort;
            TemplateCode = templateCode;
            Address = address;
            SerialSpeed = serialSpeed;
            SerialSetup = serialSetup;
            ReadTimeout = readTimeout;
            WriteTimeout = writeTimeout;
            AllowPacketRead = allowPacketRead;
            CreateDateTime = createDateTime;
            MarkForDeletion = markForDeletion;
            // DateTime here is System.DateTime, because this class has no member of that name. Now
            // is local time, so marking stores that moment's local ticks, not UTC ticks.
            DeleteDateTime = MarkForDeletion? DateTime.Now.Ticks:0;
        }

        /// <summary>
        /// No id is passed, so the base is built with its parameterless constructor.
        /// MarkForDeletion stays false and DeleteDateTime stays 0.
        /// </summary>
        public DeviceConfData(string name, string tcpAddress, int tcpPort, int protocol, int interfacePort, string templateCode, int address, int serialSpeed, int serialSetup, int readTimeout, int writeTimeout, bool allowPacketRead, long createDateTime) {
            Name = name; 
            TcpAddress = tcpAddress;
            TcpPort = tcpPort;
            Protocol = protocol;
            Interface = interfacePort;
            TemplateCode = templateCode;
            Address = address;
            SerialSpeed = serialSpeed;
            SerialSetup = serialSetup;
            ReadTimeout = readTimeout;
            WriteTimeout = writeTimeout;
            AllowPacketRead = allowPacketRead;
            CreateDateTime = createDateTime;
        }

        /// <summary>
        /// Unlike Set, this compares Id too. A row filled by Set from a source with a different id
        /// is not equal to that source.
        /// </summary>
        public bool IsEqual(IDeviceConfData deviceData) => Id == deviceData.Id
            && Name == deviceData.Name
            && TcpAddress == deviceData.TcpAddress
            && TcpPort == deviceData.TcpPort
            && Protocol == deviceData.Protocol
            && Interface == deviceData.Interface
            && TemplateCode == deviceData.TemplateCode
            && Address == deviceData.Address
            && SerialSpeed == deviceData.SerialSpeed
            && SerialSetup == deviceData.SerialSetup
            && ReadTimeout == deviceData.ReadTimeout
            && WriteTimeout == deviceData.WriteTimeout
            && AllowPacketRead == deviceData.AllowPacketRead
            && CreateDateTime == deviceData.CreateDateTime
            && MarkForDeletion == deviceData.MarkForDeletion
            && DeleteDateTime == deviceData.DeleteDateTime;

        /// <summary>
        /// Id is not copied, so the target keeps its own row identity. The deletion fields are
        /// copied here as well.
        /// </summary>
        public void Set(IDeviceConfData deviceData)
        {
            Name = deviceData.Name;
            TcpAddress = deviceData.TcpAddress;
            TcpPort = deviceData.TcpPort;
            Protocol = deviceData.Protocol;
            Interface = deviceData.Interface;
            TemplateCode = deviceData.TemplateCode;
            Address = deviceData.Address;
            SerialSpeed = deviceData.SerialSpeed;
            SerialSetup = deviceData.SerialSetup;
            ReadTimeout = deviceData.ReadTimeout;
            WriteTimeout = deviceData.WriteTimeout;
            AllowPacketRead = deviceData.AllowPacketRead;
            CreateDateTime = deviceData.CreateDateTime;
            MarkForDeletion = deviceData.MarkForDeletion;
            DeleteDateTime = deviceData.DeleteDateTime;
        }
    }
}
