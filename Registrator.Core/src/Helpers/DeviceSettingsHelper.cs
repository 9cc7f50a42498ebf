/*
 * Compares saved module and parameter settings against edited ones and produces change lists for
 * DeviceEventLog's edit messages. Each CheckChanges compares fields one by one. For each
 * difference it adds a PropertyWrapper holding the property id and the new value as text, and it
 * returns them as an array in the fixed order of the checks. An empty array means nothing changed,
 * which the logging methods treat as nothing to record.
 */
using MiscUtil.Conversion;
using Registrator.Core.Communication;
using Registrator.Core.EventLog;
using Registrator.Core.Models.Managment;
using Registrator.DAL.Db.Models;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.Core.Helpers
{
    public static class DeviceSettingsHelper
    {
        /// <summary>
        /// Extension on the stored configuration. The stored record keeps Protocol and SerialSetup
        /// as integers, so the edited enums are cast before comparing, while the logged text is the
        /// enum's ToString.
        /// </summary>
        public static PropertyWrapper<DeviceProperty>[] CheckChanges(this IDeviceConfData oldDevice, EditDeviceForm newDevice)
        {
            var lstModified = new List<PropertyWrapper<DeviceProperty>>();
            if (oldDevice.Name != newDevice.Name)
            {
                lstModified.Add(new PropertyWrapper<DeviceProperty>(DeviceProperty.Name, newDevice.Name));
            }
            if (oldDevice.Address != newDevice.Address)
            {
                // Only the new value is recorded; the old one does not appear in the journal.
                lstModified.Add(new PropertyWrapper<DeviceProperty>(DeviceProperty.ModbusAddress, newDevice.Address.ToString()));
            }
            if (oldDevice.TcpAddress != newDevice.TcpAddress)
            {
                lstModified.Add(new PropertyWrapper<DeviceProperty>(DeviceProperty.NetworkAddress, newDevice.TcpAddress));
            }
            if (oldDevice.TcpPort != newDevice.TcpPort)
            {
                lstModified.Add(new PropertyWrapper<DeviceProperty>(DeviceProperty.TcpPort, newDevice.TcpPort.ToString()));
            }
            if (oldDevice.Protocol != (int)newDevice.Protocol)
            {
                lstModified.Add(new PropertyWrapper<DeviceProperty>(DeviceProperty.Protocol, newDevice.Protocol.ToString()));
            }
            if (oldDevice.SerialSetup != (int)newDevice.SerialSetup)
            {
                lstModified.Add(new PropertyWrapper<DeviceProperty>(DeviceProperty.PortSettings, newDevice.SerialSetup.ToString()));
            }
            if (oldDevice.SerialSpeed != newDevice.SerialSpeed)
            {
                lstModified.Add(new PropertyWrapper<DeviceProperty>(DeviceProperty.Speed, newDevice.SerialSpeed.ToString()));
            }
            if (oldDevice.ReadTimeout != newDevice.ReadTimeout)
            {
                lstModified.Add(new PropertyWrapper<DeviceProperty>(DeviceProperty.ReadTimeout, newDevice.ReadTimeout.ToString()));
            }

            return lstModified.ToArray();
        }

        public static PropertyWrapper<ParameterProperty>[] CheckChanges(ModbusParameter oldParam, ModbusParameter newParam)
        {
            // The order of the checks fixes the order of changes in the message: name, address,
            // read function, format, byte order, register order, precision, multiplier.
            var lst = new List<PropertyWrapper<ParameterProperty>>();

            // Names are compared by the Value of the first entry of each Name only; any further
            // entries are ignored.
            if (oldParam.Name.FirstOrDefault().Value != newParam.Name.FirstOrDefault().Value)
            {
                lst.Add(new PropertyWrapper<ParameterProperty>(ParameterProperty.Name, newParam.Name.FirstOrDefault().Value));
            }
            if (oldParam.Address != newParam.Address)
            {
                lst.Add(new PropertyWrapper<ParameterProperty>(ParameterProperty.Address, newParam.Address.ToString()));
            }
            if (oldParam.ReadFunction != newParam.ReadFunction)
            {
                // The read function is logged as its integer value, not its name.
                lst.Add(new PropertyWrapper<ParameterProperty>(ParameterProperty.ReadFunction, ((int)newParam.ReadFunction).ToString()));
            }
            if (oldParam.DataType != newParam.DataType)
            {
                lst.Add(new PropertyWrapper<ParameterProperty>(ParameterProperty.Format, newParam.DataType.ToString("G")));
            }
            if (oldParam.BytesOrder != newParam.BytesOrder)
            {
                // Byte and register order are logged as Russian phrases chosen by whether the new
                // order is little-endian; any other value reads as most-significant first.
                lst.Add(new PropertyWrapper<ParameterProperty>(ParameterProperty.RegisterLeastByteFirst, newParam.BytesOrder == Endianness.LittleEndian ? "Младшим байтом вперед" : "Старшим байтом вперёд"));
            }
            if (oldParam.RegistersOrder != newParam.RegistersOrder)
            {
                lst.Add(new PropertyWrapper<ParameterProperty>(ParameterProperty.LeastRegisterFirst, newParam.RegistersOrder == Endianness.LittleEndian ? "Младшим регистром вперед" : "Старшим регистром вперёд"));
            }
            if (oldParam.Precision != newParam.Precision)
            {
                lst.Add(new PropertyWrapper<ParameterProperty>(ParameterProperty.Precision, newParam.Precision.ToString()));
            }
            if (oldParam.Multiplier != newParam.Multiplier)
            {
                lst.Add(new PropertyWrapper<ParameterProperty>(ParameterProperty.Multiplier, newParam.Multiplier.ToString()));
            }

            return lst.ToArray();
        }
    }
}
