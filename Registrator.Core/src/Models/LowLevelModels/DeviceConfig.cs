/*
 * Holds the stored settings of one device: the same connection fields an AddDeviceForm carries,
 * plus an Id, a creation time and a DeviceType. It has no JsonProperty attributes, so
 * Newtonsoft.Json would read and write each property under its C# name.
 */
using Newtonsoft.Json;
using Registrator.Core.Models.Managment;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Templates;
using System;

namespace Registrator.Core.Models.LowLevelModels
{
    public class DeviceConfig
    {
        public int  Id { get; set; }

        public string  Name { get; set; }

        public Protocol  Protocol { get; set; }

        public InterfacePort  InterfacePort { get; set; }

        public DateTime  CreationDateTime { get; set; }

        public uint  SerialSpeed { get; set; }

        public SerialSetup  SerialSetup { get; set; }

        public uint  Address { get; set; }

        public string  TcpAddress { get; set; }

        public uint  TcpPort { get; set; }

        public uint  ReadTimeout { get; set; }

        public uint  WriteTimeout { get; set; }

        public bool  AllowPacketRead { get; set; }

        public TemplateCode  TemplateCode { get; set; }

        public DeviceType  DeviceType { get; set; }
    }
}
