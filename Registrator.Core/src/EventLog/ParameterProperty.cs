/*
 * Names the device parameter fields whose edits IDeviceEventLog.LogEditParameter records.
 */
namespace Registrator.Core.EventLog {
    public enum ParameterProperty {
        Name,
        Address,
        Format,
        ReadFunction,
        RegisterLeastByteFirst,
        LeastRegisterFirst,
        Multiplier,
        Precision
    }
}
