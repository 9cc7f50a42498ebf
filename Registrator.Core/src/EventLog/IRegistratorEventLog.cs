/*
 * Logs a registrator settings change described by RegistratorProperty wrappers.
 */
using Registrator.Core.Helpers;
using Registrator.Core.Models.LowLevelModels;

namespace Registrator.Core.EventLog {
    public interface IRegistratorEventLog {
        void LogSettingsChanged(PropertyWrapper<RegistratorProperty>[] properties);
    }
}
