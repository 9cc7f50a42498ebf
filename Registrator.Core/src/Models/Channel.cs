/*
 * Holds one channel's live reading and state for communication: the device and register to poll,
 * the last value as text and as a double, the error code, alarm and warning flags, and relay
 * states.
 */
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Communication;
using System;

namespace Registrator.Core.Models
{
    public class Channel : ICommunicationModel
    {
        public int Id { get; set; }
        public int Number { get; set; }
        public string Name { get; set; }
        public DateTime UpdateTime { get; set; }
        public string MeasureType { get; set; }
        public bool IsAlarmMax { get; set; }
        public bool IsAlarmMin { get; set; }
        public bool IsWarningMax { get; set; }
        public bool IsWarningMin { get; set; }
        public bool HasAlarms { get; set; }
        public bool HasUnreadedAlarms { get; set; }
        /// <summary>
        /// Assigned only through the constructor, so swapping limits means creating a new Channel.
        /// </summary>
        public AlarmWarningSettings Settings { get; }

        public Channel(AlarmWarningSettings settings)
        {
            Settings = settings;
        }

        public DeviceConfig DeviceConfig { get; set; }
        public ModbusParameter Register { get; set; }

        public CommunicationErrors ErrorCode { get; set; }
        public string Value { get; set; }
        public double DValue { get; set; }
        /// <summary>
        /// Color and IsRecord can be set only from inside this assembly.
        /// </summary>
        public string Color { get; internal set; }
        public bool IsRecord { get; internal set; }
        public DateTime CreationDateTime { get; set; }
        public bool ExistData { get; set; }

        /// <summary> Состояние реле канала </summary>
        public RelayState[] RelaysState { get; set; }
    }
}
