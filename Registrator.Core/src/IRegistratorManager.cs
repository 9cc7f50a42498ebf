using Jalmenex.Base;
using Registrator.DAL;
using Registrator.DAL.Sync;
using System.Threading.Tasks;

namespace Registrator.Core
{
    /// <summary>
    /// Фасад управления настройками регистратора: сброс сечений, открывания диалога, перезагрузка, выключение регистратора.
    /// </summary>
    public interface IRegistratorManager
    {
        /// <summary>
        /// The returned flag reports whether the reset to default settings succeeded.
        /// </summary>
        Task<bool> ResetToDefault();

        Task ChangeExportPath();

        /// <summary>
        /// Returns the settings read from an exported file. The password passed here must be the
        /// one used by `ISettingsFacade.Export`.
        /// </summary>
        Task<Result<ISettingsData, DALError>> ImportSettings(string fileName, string password);

        void RemoveInnerFiles();

        /// <summary>
        /// This is asynchronous so the caller can await any shutdown work before the process ends.
        /// </summary>
        Task CloseApp();
    }
}
