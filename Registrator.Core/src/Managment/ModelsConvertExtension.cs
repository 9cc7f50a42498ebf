/*
 * Turns database configuration records into core models. ToDevice maps a device record, with the
 * device type given by the caller. ToChannel builds a channel from its record together with the
 * device config, relay states, Modbus parameter and latest reading passed in. Integer columns are
 * cast back to the enums and unsigned values the managers store them from, and stored tick counts
 * become DateTime values again.
 */
using System;
using Jalmenex.Base.Extensions;
using Registrator.Core.Helpers;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Models.TemplateModels;
using Registrator.DAL.Db.Models;

namespace Registrator.Core.Managment
{
    public static class ModelsConvertExtension
    {
        /// <summary>
        /// The type comes from the caller rather than the record; DeviceManager takes it from the
        /// template info. TemplateCode.Parse rebuilds the code object from its stored string, which
        /// is the FullCode written by DeviceManager.
        /// </summary>
        public static DeviceConfig ToDevice(this IDeviceConfData deviceConfData, DeviceType deviceType)
        {
            return new DeviceConfig
            {
                Id = deviceConfData.Id,
                Name = deviceConfData.Name,
                Address = (uint) deviceConfData.Address,
                InterfacePort = (InterfacePort) deviceConfData.Interface,
                Protocol = (Protocol) deviceConfData.Protocol,
                TcpAddress = deviceConfData.TcpAddress,
                TcpPort = (uint) deviceConfData.TcpPort,
                TemplateCode = Templates.TemplateCode.Parse(deviceConfData.TemplateCode),
                ReadTimeout = (uint) deviceConfData.ReadTimeout,
                WriteTimeout = (uint) deviceConfData.WriteTimeout,
                SerialSetup = (SerialSetup) deviceConfData.SerialSetup,
                SerialSpeed = (uint) deviceConfData.SerialSpeed,
                AllowPacketRead = deviceConfData.AllowPacketRead,
                CreationDateTime = new DateTime(deviceConfData.CreateDateTime),
                DeviceType = deviceType
            };
        }

        public static Channel ToChannel(this IChannelConfData dbModel, IChannelDataConfData confData, DeviceConfig devConfig, RelayState[] relayStates, Communication.ModbusParameter parameter, double value, int errorCode, bool existData)
        {
            // EnableAlarmWarning packs four flags. Bits 0 to 3, read with GetBit, become the four
            // boolean arguments in that order. For example, a value of 5 (binary 0101) sets the
            // first and third.
            return new Channel(new AlarmWarningSettings(dbModel.AlarmMaxLevel,
                dbModel.AlarmMinLevel,
                dbModel.WarningMaxLevel,
                dbModel.WarningMinLevel,
                dbModel.EnableAlarmWarning.GetBit(0),
                dbModel.EnableAlarmWarning.GetBit(1),
                dbModel.EnableAlarmWarning.GetBit(2),
                dbModel.EnableAlarmWarning.GetBit(3)))
            {
                Id = dbModel.Id,
                Name = dbModel.Name,
                DeviceConfig = devConfig,
                Number = dbModel.Number,
                MeasureType = dbModel.MeasureType,
                Register = parameter,
                Color = dbModel.Color,
                IsRecord = dbModel.IsRecord,
                RelaysState = relayStates,
                Value = value.ToPrecisionString(parameter.Precision),
                ErrorCode = (Communication.CommunicationErrors) errorCode,
                DValue = value,
                ExistData = existData,
                CreationDateTime = new DateTime(dbModel.CreateDateTime)
            };
        }
    }
}
