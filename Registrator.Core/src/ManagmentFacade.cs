/*
 * Serves as the single entry point that passes device, channel, history and graph calls to
 * injected managers and also reacts to hardware events. The constructor subscribes to USB,
 * battery, communicator and configuration events. USB sync failures, unsafe USB removal and loss
 * of external power write event-log entries and raise alarms under trigger keys, and the matching
 * good outcomes clear those alarms. Any configuration change sets the communicator's DataChanged
 * flag and invalidates the channel cache. Each communicator read result refills that cache and is
 * passed on through OnChannelsUpdated.
 */
using AutoMapper;
using Registrator.Core.Managment;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Settings;
using Registrator.Core.Templates;
using Registrator.Core.Utils;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Jalmenex.Base.Graph;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using Registrator.Core.Usb;
using Registrator.Core.EventLog;
using Registrator.Core.Triggers;
using Registrator.DAL;
using Registrator.Core.Communication;
using System.Collections;

namespace Registrator.Core
{
    public class ManagmentFacade : IManagmentFacade
    {
        #region Private field...
        private IDeviceDbManager _deviceDbManager;
        private IChannelDbManager _channelDbManager;
        private IDataDbManager _dataManager;
        private IDataConfDbManager _channelConfDbManager;

        private Communicator _communicator;

        private ITemplateManagmentFacade _templateFacade;
        private IRelayManagmentFacade _relayFacade;
        private IUsbFacade _usbFacade;
        private IMainEventLog _mainEventLog;
        private IAlarmManagerControl _alarmManager;
        private ITriggerFactory _triggerFactory;

        private IDeviceManager _deviceManager;
        private IChannelManager _channelManager;
        private IHistoryManager _historyManager;
        private IGraphManager _graphManager;

        private ISettingsFacade _settings;
        #endregion

        #region Private method (reaction)...

        #region Observers

        /// <summary>
        /// RestartUpdate raises this event, and the constructor wires it to
        /// ManagmentFacade_ConfigUpdated, so a restart is handled exactly like a configuration
        /// change.
        /// </summary>
        event EventHandler ConfigUpdated;

        /// <summary>
        /// The detach is always logged. An unsafe removal raises the sync alarm with the
        /// description, category and type that the log call returns, while a safe removal clears
        /// that alarm.
        /// </summary>
        void _usbFacade_Detached(object sender, UsbChangedEventArgs e)
        {
            var now = DateTime.Now;
            _mainEventLog.LogUsbDetached(now);

            // This is the same key used by _usbFacade_OnSyncResult, so detach handling and sync
            // results raise and clear one shared alarm.
            var triggerKeySync = TriggerKeyWrapper.Sync();
            if (!e.Safe)
            {
                var (descr, cat, type) = _mainEventLog.LogUsbNotSyncByDetach(now);
                _alarmManager.RegisterAlarm(triggerKeySync, now, descr, 0, cat, type);
            }
            else
            {
                _alarmManager.UnregisterAlarm(triggerKeySync);
            }
        }

        void _usbFacade_Attached(object sender, UsbChangedEventArgs e)
        {
            _mainEventLog.LogUsbAttached(DateTime.Now);
        }

        void Battery_BatteryInfoChanged(object sender, BatteryInfoChangedEventArgs e)
        {
            // Every source other than Battery counts as connected, including an Unknown source.
            var isConnected = e.PowerSource switch
            {
                BatteryPowerSource.Battery => false,
                _ => true
            };

            var trigger = TriggerKeyWrapper.Power();
            // The state is passed to the trigger as 1 or 0. The alarm and event log are touched
            // only when Set returns true.
            if (_triggerFactory.Get(trigger).Set(Convert.ToInt32(isConnected)))
            {
                var now = DateTime.Now;
                if (!isConnected)
                {
                    var (descr, cat, type) = _mainEventLog.LogPowerDisconnect(now);
                    _alarmManager.RegisterAlarm(trigger, now, descr, 0, cat, type);
                }
                else
                {
                    _alarmManager.UnregisterAlarm(trigger);
                    _mainEventLog.LogPowerConnected(now);
                }
            }
        }

        void _usbFacade_AttachError(object sender, AttachUsbError e)
        {
            _mainEventLog.LogAttachUsbFlashError(DateTime.Now, e);
        }

        /// <summary>
        /// A failed sync logs the error code and raises the shared sync alarm; a successful sync
        /// clears it.
        /// </summary>
        void _usbFacade_OnSyncResult(object sender, Result<bool, SyncError> e)
        {
            var triggerKeySync = TriggerKeyWrapper.Sync();

            if (e.IsError)
            {
                var dt = DateTime.Now;
                var (descr, cat, type) = _mainEventLog.LogSyncError(dt, e.ErrorCode);
                _alarmManager.RegisterAlarm(triggerKeySync, dt, descr, 0, cat, type);
            }
            else
            {
                _alarmManager.UnregisterAlarm(triggerKeySync);
            }
        }

        #endregion

        #region Communicator

        /// <summary>
        /// DataChanged tells the communicator to pick up the new configuration. Invalidating the
        /// cache makes the next GetChannels call load from the channel manager instead of the
        /// cache.
        /// </summary>
        private void ManagmentFacade_ConfigUpdated(object sender, EventArgs e)
        {
            _communicator.DataChanged = true;
            ChannelsCacheAdapter.InvalidateCache();
        }

        /// <summary>
        /// The cache is refreshed before OnChannelsUpdated fires, so it already holds the new
        /// channels when subscribers run.
        /// </summary>
        private void _communicator_ReadResultEvent(object sender, IEnumerable<Channel> channels)
        {
            ChannelsCacheAdapter.UpdateCache(channels);
            OnChannelsUpdated?.Invoke(this, channels);
        }

        #endregion

        #endregion

        #region Public constructor...
        public ManagmentFacade
        (
           IDeviceDbManager deviceDbManager,
           IChannelDbManager channelDbManager,
           IDataConfDbManager channelConfDbManager,
           IDataDbManager dataDbManager,
           ITemplateManagmentFacade templateFacade,
           IRelayManagmentFacade relayFacade,

           IUsbFacade usbFacade,
           IUsbSerialFacade serialFacade,
           IAlarmManagerControl alarmManager,
           ITriggerFactory triggerFactory,
           IMainEventLog mainEventLog,

           IDeviceManager deviceManager,
           IChannelManager channelManager,
           IHistoryManager historyManager,
           IGraphManager graphManager,

           Communicator communicator
        )
        {
            #region set fields

            this._triggerFactory = triggerFactory;
            this._usbFacade = usbFacade;
            this._deviceDbManager = deviceDbManager;
            this._channelDbManager = channelDbManager;
            this._dataManager = dataDbManager;
            this._channelConfDbManager = channelConfDbManager;
            this._mainEventLog = mainEventLog;

            this._templateFacade = templateFacade;
            this._relayFacade = relayFacade;

            this._alarmManager = alarmManager;

            this._deviceManager = deviceManager;
            this._channelManager = channelManager;
            this._historyManager = historyManager;
            this._graphManager = graphManager;
            this._communicator = communicator;
            #endregion

            #region subscribes
            // The facade subscribes to its own private event so that RestartUpdate reuses the same
            // handler as the device, channel and relay managers.
            this.ConfigUpdated += ManagmentFacade_ConfigUpdated;
            this._deviceManager.ConfigUpdated += ManagmentFacade_ConfigUpdated;
            this._channelManager.ConfigUpdated += ManagmentFacade_ConfigUpdated;
            relayFacade.ConfigUpdated += ManagmentFacade_ConfigUpdated;
            this._communicator.ReadResultEvent += _communicator_ReadResultEvent;

            this._usbFacade.OnSyncResult += _usbFacade_OnSyncResult;
            this._usbFacade.AttachError += _usbFacade_AttachError;
            this._usbFacade.Attached += _usbFacade_Attached;
            this._usbFacade.Detached += _usbFacade_Detached;
            Battery.BatteryInfoChanged += Battery_BatteryInfoChanged;
            #endregion
        }
        #endregion

        public event EventHandler<IEnumerable<Channel>> OnChannelsUpdated;

        /// <summary>
        /// The battery event fires only when the state changes, so the current power state is
        /// pushed once by hand here. The method returns this so it can be chained after
        /// construction.
        /// </summary>
        public ManagmentFacade Start()
        {
            //hand call
            Battery_BatteryInfoChanged(this, new BatteryInfoChangedEventArgs(Battery.ChargeLevel, Battery.State, Battery.PowerSource));
            return this;
        }

        #region Device...
        public Result<int, DeviceError> AddDevice(AddDeviceForm form, DeviceFilter deviceType)
        {
            return _deviceManager.AddDevice(form, deviceType);
        }

        public Result<int, DeviceError> DeleteDevice(int id)
        {
            return _deviceManager.DeleteDevice(id);
        }

        public Result<int, DeviceError> EditDevice(EditDeviceForm form, DeviceFilter deviceType)
        {
            return _deviceManager.EditDevice(form, deviceType);
        }

        public Result<IEnumerable<DeviceConfig>, DeviceError> GetDevices(DeviceFilter deviceType)
        {
            return _deviceManager.GetDevices(deviceType);
        }

        public Result<DeviceConfig, DeviceError> GetDevice(int id)
        {
            return _deviceManager.GetDevice(id);
        }

        public Result<IReadOnlyList<int>> CheckDeviceIsUsed(int deviceId)
        {
            return _deviceManager.CheckDeviceIsUsed(deviceId);
        }
        #endregion

        #region Channel...

        #region AddChannel

        public Result<int, ChannelError> AddChannel(ChannelInitModel initModel, AddChannelForm form)
        {
            return _channelManager.AddChannel(initModel, form);
        }

        public void InitNewChannels()
        {
            _channelManager.InitNewChannels();
        }
        #endregion

        #region EditChannel

        public Result<int, ChannelError> EditChannel(EditChannelForm form)
        {
            return _channelManager.EditChannel(form);
        }
        #endregion

        #region DeleteChannel

        public Result<int, ChannelError> DeleteChannel(int id)
        {
            return _channelManager.DeleteChannel(id);
        }
        #endregion

        #region GetChannels

        public Result<IEnumerable<Channel>, ChannelError> GetChannels()
        {
            // The channel manager's GetChannels is passed as the loader that the cache adapter
            // uses when its cache is empty or invalidated.
            return ChannelsCacheAdapter.GetChannels(_channelManager.GetChannels);
        }
        public Task<Result<IEnumerable<Channel>, ChannelError>> GetChannelsAsync()
        {
            // The synchronous cached read runs on a thread-pool thread, so awaiting callers are
            // not blocked.
            return Task.Run(() =>
            {
                return GetChannels();
            });
        }
        #endregion

        #region InitAddChannel

        public ChannelInitModel InitAddChannel()
        {
            return _channelManager.InitAddChannel();
        }

        /// <summary>
        /// Removes the init model's id from the channel manager's InitChannelIds list.
        /// </summary>
        public void DeInitAddChannel(ChannelInitModel initModel)
        {
            _channelManager.InitChannelIds.Remove(initModel.Id);
        }
        #endregion

        #region GetChannel

        public Result<Channel, ChannelError> GetChannel(int id)
        {
            return _channelManager.GetChannel(id);
        }
        #endregion

        #region GetChannelCount

        public Result<int> GetChannelsCount()
        {
            return _channelManager.GetChannelsCount();
        }

        public Result<IEnumerable<int>> GetEmptyNumbers()
        {
            return _channelManager.GetEmptyNumbers();
        }

        public IDictionary<string, bool> GetEmptyColorsForChannels()
        {
            return _channelManager.GetEmptyColorsForChannels();
        }

        #endregion

        #endregion

        #region update...
        public void InvokeUpdate()
        {
            _communicator.InvokeAll();
        }

        /// <summary>
        /// The settings are stored, and polling starts with this facade passed to the communicator.
        /// The result is always true.
        /// </summary>
        public Result<bool> StartUpdate(ISettingsFacade settings)
        {
            _settings = settings;
            _communicator.Start(settings, this);
            return new Result<bool>(true);
        }

        public DateTime LastUpdate
        {
            get
            {
                return _communicator.LastUpdate;
            }
        }

        public bool IsUpdaterFreeze()
        {
            // The updater counts as frozen when the last update is more than five minutes old. For
            // example, a last update at 10:00 checked at 10:06 gives 6 minutes, which returns
            // true.
            return (DateTime.Now - LastUpdate).TotalMinutes > 5;
        }

        public async Task StopUpdate()
        {
            await _communicator.Stop();
        }

        public void RestartUpdate()
        {
            // This does not stop or start the communicator. It only raises ConfigUpdated, which
            // sets DataChanged and invalidates the channel cache.
            ConfigUpdated?.Invoke(this, new EventArgs());
        }
        #endregion

        /// <summary>
        /// Each store is opened first if it is closed, so that RemoveAll runs against an open
        /// store. Then channels, data, devices and data configurations are wiped in that order.
        /// </summary>
        public void DropAll()
        {
            if (_channelDbManager.IsClosed()) _channelDbManager.Open();
            if (_deviceDbManager.IsClosed()) _deviceDbManager.Open();
            if (_dataManager.IsClosed()) _dataManager.Open();
            if (_channelConfDbManager.IsClosed()) _channelConfDbManager.Open();

            _channelDbManager.RemoveAll();
            _dataManager.RemoveAll();
            _deviceDbManager.RemoveAll();
            _channelConfDbManager.RemoveAll();
        }

        public DALResult ClearTriggers()
        {
            return _triggerFactory.Clear();
        }

        #region old dev parameter

        #region in-device

        /// <summary>
        /// The channel store is cast to the generic IDbManager to reach GetAllByMarked. If the
        /// instance does not implement that interface, the cast throws InvalidCastException.
        /// </summary>
        private IDbManager<ChannelConfData, IChannelConfData, int> _channelDbManager1 => (IDbManager<ChannelConfData, IChannelConfData, int>)_channelDbManager;

        /// <summary>
        /// ищем пустые параметры на устройстве с id = device_id
        /// </summary>
        /// <param name="device_id"></param>
        /// <returns></returns>
        public IEnumerable<ModbusParameter> GetEmptyParametersByDevice(int device_id)
        {
            // The device's template code decides which parameters are candidates.
            var device_response = _deviceDbManager.Get(device_id);
            var dev = device_response.Data;

            // Only channels whose marked flag is false are loaded and checked for occupancy.
            var channelsResponse = _channelDbManager1.GetAllByMarked(false);
            var channels = channelsResponse.Data;


            var modbusParams = _templateFacade.LoadTemplate(dev.TemplateCode, false).Data.Parameters
                .Select(x => x.ToModbusParameter());


            var emptyChannels = channels.Select(x => x.Id).ToList();
            emptyChannels.AddRange(_channelManager.InitChannelIds);




            var relays = _relayFacade.GetAllRelays();
            // A parameter is kept only if no channel and no relay on this device already uses its
            // code. The list is built before the method returns.
            return modbusParams
                 .Where(x => CheckParameter(dev.Id, x, channels, relays))
                 .ToList();
        }

        private bool CheckParameter(int dev_id, ModbusParameter parameter, IEnumerable<IChannelConfData> channels, IReadOnlyList<Relay> allRelays)
        {
            // The non-short-circuit & runs both checks even when the input check already fails.
            return CheckParameterIsFreeAsInput(dev_id, parameter.Code, channels) &
                CheckParameterIsFreeAsOutput(dev_id, parameter.Code, allRelays);
        }

        /// <summary>
        /// A parameter counts as taken for input when any channel has the same device id and
        /// parameter code. An empty channel list makes it free.
        /// </summary>
        private bool CheckParameterIsFreeAsInput(int device_id, string paramCode, IEnumerable<IChannelConfData> channels)
        {
            foreach (var channel in channels)
            {
                if (channel.DeviceId == device_id && channel.ParamCode == paramCode)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// A parameter counts as taken for output when any relay has the same device id and
        /// parameter code.
        /// </summary>
        private bool CheckParameterIsFreeAsOutput(int device_id, string paramCode, IReadOnlyList<Relay> relays)
        {
            foreach (var relay in relays)
            {
                if (relay.DeviceId == device_id && relay.ParameterCode == paramCode)
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #endregion

        public Task<ArchiveDataResult<HistoryData>> GetData(IProgress<int> progress, byte channelNumber, DateTime startTime, DateTime endTime,
            CancellationToken token)
        {
            // Reads the archive for one channel number over the time range, passing progress and
            // cancellation through.
            return _historyManager.GetData(progress, channelNumber, startTime, endTime, token);
        }

        public Task<ArchiveDataResult<Dictionary<byte, HistoryData>>> GetData(IProgress<int> progress,
            IReadOnlyList<byte> channelsNumbers, DateTime startTime, DateTime endTime, CancellationToken token)
        {
            // Reads the archive for several channel numbers and returns the results keyed by
            // channel number.
            return _historyManager.GetData(progress, channelsNumbers, startTime, endTime, token);
        }

        public Task<ArchiveDataResult<Dictionary<byte, HistoryData>>> GetData(IProgress<int> progress, DateTime startTime,
            DateTime endTime, CancellationToken token)
        {
            // Reads the archive for all channels in the time range and returns the results keyed
            // by channel number.
            return _historyManager.GetData(progress, startTime, endTime, token);
        }

        public Task<(Result<double>, Result<double>, Result<double>, Result<double>)> CalculateMinMax(
            IReadOnlyList<ChannelData> data, int precision)
        {
            // The four results come back as one tuple from the history manager, each as its own
            // Result.
            return _historyManager.CalculateMinMax(data, precision);
        }

        public GraphSettings GetGraphSettings()
        {
            // Builds a snapshot of the graph manager's Y-range flag, limits and Start value.
            // SetGraphSettings writes the same four values back.
            return new GraphSettings(_graphManager.IsMaxMinYSetted, _graphManager.MinY, _graphManager.MaxY, _graphManager.Start);
        }

        public void SetGraphSettings(GraphSettings data)
        {
            _graphManager.IsMaxMinYSetted = data.IsMaxMinYSetted;
            _graphManager.MinY = data.MinY;
            _graphManager.MaxY = data.MaxY;
            _graphManager.Start = data.Start;
        }

        public void ChangeGroupChannel()
        {
            _usbFacade.ChangeGroupChannel();
        }

        internal IEnumerable<RelayCommunicationModel> GetRelayCommunicationModels(IEnumerable<Channel> channels)
        {
            // Relays are gathered channel by channel, so a relay linked to two given channels
            // appears twice.
            var allRelays = new List<Relay>();
            foreach (var channel in channels)
            {
                allRelays.AddRange(_relayFacade.GetRelaysByChannel(channel.Id));
            }

            var models = new List<RelayCommunicationModel>();
            foreach (var relay in allRelays)
            {
                var res = ToRelayCommunicationModel(relay);
                // A relay that fails to convert is reported to App Center Crashes and skipped, so
                // the result can hold fewer models than there are relays.
                if (res.IsError)
                {
                    Crashes.TrackError(new Exception($"error convert relay to RelayCommModel: " + res.Message));
                    continue;
                }

                models.Add(res.Data);
            }

            return models;
        }

        /// <summary>
        /// Resolves the relay's device and loads the device's full template. It finds the template
        /// channel whose value register code matches the relay's parameter code. It then reads the
        /// stored channel configuration to get the channel number and name. Each failure comes back
        /// as an error result instead of an exception.
        /// </summary>
        private Result<RelayCommunicationModel> ToRelayCommunicationModel(Relay relay)
        {
            var deviceId = relay.DeviceId;
            var devResult = GetDevice(deviceId);
            if (devResult.IsError)
            {
                return new Result<RelayCommunicationModel>(ErrorCode.ERROR, "get device error: " + JsonConvert.SerializeObject(devResult));
            }
            var dev = devResult.Data;

            var templateResult = _templateFacade.LoadFullTemplate(TemplateCode.Parse(dev.TemplateCode.FullCode));

            if (templateResult.IsError)
            {
                return new Result<RelayCommunicationModel>(ErrorCode.ERROR, "get device error: " + JsonConvert.SerializeObject(templateResult));
            }

            try
            {
                // If no template channel matches, chanel is null and reading ValueRegister below
                // throws; the catch turns that into an error result.
                JalmenexTemplateChannel chanel = templateResult.Data.ToJalmenexInputDeviceTemplate(_templateFacade.GetTemplateInfo(dev.TemplateCode)).Channels
                    .FirstOrDefault(x => x.ValueRegister.Code == relay.ParameterCode);
                var configChanelData = _channelDbManager.Get(relay.ChannelId).Data;

                // The stored channel number is narrowed to a byte for the communication model.
                var model = new RelayCommunicationModel((byte)configChanelData.Number, configChanelData.Name, relay, dev, chanel.ValueRegister);
                return new Result<RelayCommunicationModel>(model);
            }
            catch (Exception ex)
            {
                return new Result<RelayCommunicationModel>(ErrorCode.ERROR, ex.ToString());
            }
        }
    }
}
