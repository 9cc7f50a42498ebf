/*
 * Read-only device identity values and installer version, plus a reset counter that alone can be
 * set.
 */
namespace Registrator.Core.Settings {
    public interface ISystemSettings {
        string MacAddress { get; }
        string FactoryNumber { get; }
        string Imei { get; }
        string InstallerVersion { get; }
        int ResetCounter { get; }
        void SetResetCounter(int cont);
    }
}
