/*
 * Records device events by device name: adding, deleting and editing devices, and adding, deleting
 * or editing their parameters, with edits given as property wrappers.
 */
using Registrator.Core.Communication;
using Registrator.Core.Models.LowLevelModels;

namespace Registrator.Core.EventLog {
    public interface IDeviceEventLog {
        void LogAdd(string name);
        void LogDelete(string name);
        void LogEdit(string name, PropertyWrapper<DeviceProperty>[] properties);
        void LogAddParameter(string deviceName, string address);
        void LogDeleteParameter(string deviceName, string address);
        void LogEditParameter(string deviceName, PropertyWrapper<ParameterProperty>[] properties);
    }
}
