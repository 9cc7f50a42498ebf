/*
 * Combines a relay with the device configuration and Modbus register used to write it, plus the
 * owning channel's name and number.
 */
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Communication;

namespace Registrator.Core.Models
{
    public class RelayCommunicationModel : Relay, ICommunicationModel
    {
        public DeviceConfig DeviceConfig { get; private set; }
        public ModbusParameter Register { get; private set; }

        public string ChannelName { get; set; }
        public byte ChannelNumber { get; set; }

        /// <summary>
        /// This constructor leaves ChannelName null and ChannelNumber 0 until set through their
        /// public setters.
        /// </summary>
        public RelayCommunicationModel(int id, int channel_id, int device_id, int number, string param_code, Expression expression, DeviceConfig device, ModbusParameter parameter, bool lastState, int lastErrorCode)
            : base(id, channel_id, device_id, number, param_code, expression, lastState, lastErrorCode)
        {
            DeviceConfig = device;
            Register = parameter;
        }

        /// <summary>
        /// Copies the relay's identity, expression, last ValueToWrite and ErrorCode through the
        /// base constructor; IsNeedWrite and DateTime are not copied and start as false and
        /// default.
        /// </summary>
        public RelayCommunicationModel(byte channelNumber, string channelName, Relay relay, DeviceConfig device, ModbusParameter parameter)
         : base(relay.Id, relay.ChannelId, relay.DeviceId, relay.Number, relay.ParameterCode, relay.Expression, relay.ValueToWrite, relay.ErrorCode)
        {
            DeviceConfig = device;
            Register = parameter;
            ChannelName = channelName;
            ChannelNumber = channelNumber;
        }
    }
}
