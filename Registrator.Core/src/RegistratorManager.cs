/*
 * Coordinates the operations that touch several subsystems at once: factory reset, settings
 * import, export-path change, internal file removal and shutdown. Each destructive operation first
 * stops the management updates and the USB timer and forces a USB sync. It then clears or replaces
 * data, restarts updates with the settings facade and restarts the timer. The eight collaborators
 * are injected once through the constructor and shared by all methods. The channel cache is static
 * and is invalidated after stored data changes.
 */
using System;
using System.Threading.Tasks;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.Core.Managment;
using Registrator.Core.Service;
using Registrator.Core.Settings;
using Registrator.Core.Usb;
using Registrator.DAL;
using Registrator.DAL.Importer;
using Registrator.DAL.Sync;
using Microsoft.AppCenter.Crashes;
using Registrator.Core.Users;

namespace Registrator.Core
{
    public class RegistratorManager : IRegistratorManager
    {
        private IUsbFacade _usbFacade;
        private IManagmentFacade _managmentFacade;
        private IDataControlService _dataControlService;
        private ISystemSettings _systemSettings;
        private ISettingsFacade _settingsFacade;
        private IGroupManager _groupManager;
        private IUserManager _userManager;
        private IOsService _osService;

        public RegistratorManager(
            IUsbFacade usbFacade,
            IManagmentFacade managmentFacade,
            IDataControlService dataControlService,
            ISystemSettings systemSettings,
            ISettingsFacade settingsFacade,
            IGroupManager groupManager,
            IUserManager userManager,
            IOsService osService)
        {
            _usbFacade = usbFacade;
            _managmentFacade = managmentFacade;
            _dataControlService = dataControlService;
            _systemSettings = systemSettings;
            _settingsFacade = settingsFacade;
            _groupManager = groupManager;
            _userManager = userManager;
            _osService = osService;
        }

        /// <summary>
        /// Restores factory state and reports success as a bool; any exception goes to App Center
        /// crash reporting and yields false. The steps run in a fixed order: updates and the timer
        /// stop first, the sync runs before any data is removed, and defaults for settings, groups
        /// and users are applied only after the data is gone.
        /// </summary>
        public async Task<bool> ResetToDefault()
        {
            try
            {
                await _managmentFacade.StopUpdate();
                _usbFacade.StopTimer();

                await _usbFacade.ForceSync();

                await _settingsFacade.ChangeExportPath(_usbFacade);

                _dataControlService.RemoveAllData();

                _usbFacade.RemoveInternalData();

                _settingsFacade.SetDefault();

                _groupManager.SetDefault();
                _userManager.SetDefault();

                ChannelsCacheAdapter.InvalidateCache();

                _managmentFacade.StartUpdate(_settingsFacade);

                _usbFacade.StartTimer();
            }
            catch (Exception e)
            {
                // The catch does not restart updates or the timer, so an exception after the first
                // step leaves both stopped.
                Crashes.TrackError(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike ResetToDefault, this has no try/catch: an exception leaves updates and the timer
        /// stopped. A file that cannot be read with the password is refused before anything is
        /// removed; a later failed import is still returned to the caller, and updates restart
        /// either way.
        /// </summary>
        public async Task<Result<ISettingsData, DALError>> ImportSettings(string fileName, string password)
        {
            var readResult = new SettingsImporter().Read(fileName, password);
            if (readResult.IsError)
                return readResult;

            await _managmentFacade.StopUpdate();
            _usbFacade.StopTimer();

            await _usbFacade.ForceSync();

            
            // Uses the variant that raises no events, unlike ResetToDefault, and runs before the
            // export path is changed, whereas the reset changes the path first.
            _dataControlService.RemoveAllDataWithoutEvents();

            _usbFacade.RemoveInternalData();

            await _settingsFacade.ChangeExportPath(_usbFacade);

            var result = _settingsFacade.Import(fileName, password);

            if (!result.IsError)
            {
                // New channels are initialised only when the import succeeded; the cache
                // invalidation and restart below run in both cases.
                _managmentFacade.InitNewChannels();
            }

            ChannelsCacheAdapter.InvalidateCache();

            _managmentFacade.StartUpdate(_settingsFacade);
            _usbFacade.StartTimer();
            return result;
        }

        public async Task ChangeExportPath()
        {
            await _settingsFacade.ChangeExportPath(_usbFacade);
        }

        public void RemoveInnerFiles()
        {
            _usbFacade.RemoveInternalData();
        }

        /// <summary>
        /// Stops updates and the timer and forces a final sync, so killing the process is the last
        /// step.
        /// </summary>
        public async Task CloseApp()
        {
            await _managmentFacade.StopUpdate();
            _usbFacade.StopTimer();

            await _usbFacade.ForceSync();

            _osService.KillApp();
        }
    }
}
