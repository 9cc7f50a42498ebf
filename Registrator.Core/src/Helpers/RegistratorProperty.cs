/*
 * Names the registrator settings whose changes IRegistratorEventLog records.
 */
namespace Registrator.Core.Helpers {
    public enum RegistratorProperty {
        Name,
        Time,
        ExportType,
        RequestPeriod
    }
}
