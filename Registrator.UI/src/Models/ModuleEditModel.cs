/*
 * Carries a module's editing context between screens: the back-navigation target, the device id
 * and, optionally, a ModuleData snapshot of previously entered values.
 */
namespace Registrator.UI.Models
{
    public class ModuleEditModel
    {
        private ModuleData _moduleData;
        
        public ModuleEditModel(BackModuleNavigation backNavigationParam, int deviceId, string name, uint adders, uint timeOut, int protocolIndex, string templateCode, int templateIndex, Core.Models.Managment.SerialSetup serialSetup, string tcpAddress, DataRateEnum serialSpeed, uint tcpPort)
        {
            BackNavigation = backNavigationParam;
            DeviceId = deviceId;
            _moduleData = new ModuleData
            (
                name,
                adders,
                timeOut,
                protocolIndex,
                templateCode,
                templateIndex,
                serialSetup,
                tcpAddress,
                serialSpeed,
                tcpPort
            );
            // Marks this context as restoring earlier values; the short constructor clears the
            // flag instead.
            _isRestore = true;
        }

        /// <summary>
        /// The device id defaults to -1 when none is given, and no data is carried, so GetData
        /// returns null.
        /// </summary>
        public ModuleEditModel(BackModuleNavigation backNavigationParam, int deviceId = -1)
        {
            BackNavigation = backNavigationParam;
            DeviceId = deviceId;
            _moduleData = null;
            _isRestore = false;
        }

        public ModuleData GetData()
        {
            return _moduleData;
        }

        /// <summary>
        /// Drops the snapshot without resetting the restore flag, so IsRestore can still return
        /// true while GetData returns null.
        /// </summary>
        public void NullableData()
        {
            _moduleData = null;
        }

        public bool IsRestore()
        {
            return _isRestore;
        }

        public int DeviceId;
        private bool _isRestore;
        public BackModuleNavigation BackNavigation;
    }
}
