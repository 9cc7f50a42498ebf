/*
 * Defines the enums the event log uses to tag entries: which alarm or warning limit was crossed,
 * which channel or device property changed, and each event's category and severity.
 */
namespace Registrator.Core.EventLog {
    public enum AlarmWarningType {
        Max,
        Min
    }

    /// <summary>
    /// Members take implicit ordinals from 0, so inserting one renumbers every later member.
    /// </summary>
    public enum ChannelProperty {
        Name,
        Number,
        Color,
        MeasureType,
        InputModule,
        InputParameter,
        AlarmMaxValue,
        AlarmMinValue,
        AlarmMaxEnable,
        AlarmMinEnable,
        WarningMaxValue,
        WarningMinValue,
        WarningMaxEnable,
        WarningMinEnable,
        WriteToDb,
        RelayAdded,
        RelayRemoved
    }

    public enum DeviceProperty {
        Name,
        Protocol,
        NetworkAddress,
        TcpPort,
        ModbusAddress,
        Speed,
        PortSettings,
        ReadTimeout,
        ParameterAdded,
        ParameterRemoved,
        ParameterEdited
    }

    public enum EventCategory {
        System,
        UserAction,
        Channel,
        Power
    }

    public enum EventType {
        Info,
        Warning,
        Alarm
    }
}
