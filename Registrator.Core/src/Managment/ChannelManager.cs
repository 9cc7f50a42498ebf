using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.Core.Communication;
using Registrator.Core.EventLog;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Models.TemplateModels;
using Registrator.Core.Templates;
using Registrator.Core.Triggers;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Registrator.Core.Managment
{
    public class ChannelManager : IChannelManager
    {
        private readonly IDeviceDbManager _deviceDbManager;
        private readonly IChannelDbManager _channelDbManager;
        private readonly IDataDbManager _dataManager;
        private readonly IDataConfDbManager _channelConfDbManager;
        private readonly Communicator _communicator;
        private readonly ITemplateManagmentFacade _templateFacade;
        private readonly IRelayManagmentFacade _relayFacade;
        private readonly IChannelEventLog _channelLog;
        private readonly IAlarmManagerControl _alarmManager;
        private readonly ITriggerFactory _triggerFactory;
        private readonly IDeviceManager _deviceManager;

        public event EventHandler ConfigUpdated;

        public List<int> InitChannelIds { get; } = new List<int>();

        public ChannelManager(IDeviceDbManager deviceDbManager,
            IChannelDbManager channelDbManager,
            IDataDbManager dataManager,
            IDataConfDbManager channelConfDbManager,
            Communicator communicator,
            ITemplateManagmentFacade templateFacade,
            IRelayManagmentFacade relayFacade,
            IChannelEventLog channelLog,
            IAlarmManagerControl alarmManager,
            ITriggerFactory triggerFactory,
            IDeviceManager deviceManager)
        {
            _deviceDbManager = deviceDbManager;
            _channelDbManager = channelDbManager;
            _dataManager = dataManager;
            _channelConfDbManager = channelConfDbManager;
            _communicator = communicator;
            _relayFacade = relayFacade;
            _templateFacade = templateFacade;
            _channelLog = channelLog;
            _alarmManager = alarmManager;
            _triggerFactory = triggerFactory;
            _deviceManager = deviceManager;
        }

        private bool IsConflictByNumber(AddChannelForm form, int id)
        {
            var channelsRes = _channelDbManager.GetAllByMarked(false);
            if (channelsRes.IsError)
            {
                return true;
            }
            if (channelsRes.Data.Any(x => x.Number == form.Number && x.Id != id))
            {
                return true;
            }
            return false;
        }

        private bool IsConflictByName(AddChannelForm form, int id)
        {
            var channelsRes = _channelDbManager.GetAllByMarked(false);
            if (channelsRes.IsError)
            {
                return true;
            }
            if (channelsRes.Data.Any(x => x.Name == form.Name && x.Id != id))
            {
                return true;
            }
            return false;
        }

        private bool IsParamExistInTemplate(string paramCode, string templateCode, ITemplateManagmentFacade templateFacade)
        {
            var res = templateFacade.LoadTemplate(templateCode, false);

            if (res.IsError)
            {
                return false;
            }

            return res.Data.Parameters.Exists(x => x.Code == paramCode);
        }

        #region Channels

        public Result<int, ChannelError> AddChannel(ChannelInitModel initModel, AddChannelForm form)
        {
            if (_channelDbManager.IsClosed() && _channelDbManager.Open().IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            if (IsConflictByNumber(form, initModel.Id))
            {
                return new Result<int, ChannelError>(ChannelError.ChannelNumberConflict, "number conflict");
            }

            if (IsConflictByName(form, initModel.Id))
            {
                return new Result<int, ChannelError>(ChannelError.ChannelNameConflict, "name conflict");
            }

            var deviceRes = _deviceManager.GetDevice(form.DeviceId);

            if (!IsParamExistInTemplate(form.ParameterCode, deviceRes.Data.TemplateCode.FullCode, _templateFacade))
            {
                // Не должно случиться 
                return new Result<int, ChannelError>(ChannelError.ParamNotFound, "ParamNotFound");
            }

            var enabledByte = Core.ModelsConvertExtension.ToByte(new[] { form.AlarmMaxEnable, form.AlarmMinEnable, form.WarningMaxEnable, form.WarningMinEnable });

            if (_channelDbManager.Create(new ChannelConfData
            {
                Id = initModel.Id,

                DeviceId = form.DeviceId,
                Name = form.Name,
                Number = form.Number,
                ParamCode = form.ParameterCode,
                MeasureType = form.MeasureType,
                Color = form.Color,
                IsRecord = form.IsRecord,
                CreateDateTime = DateTime.Now.Ticks,

                AlarmMaxLevel = form.AlarmMax,
                AlarmMinLevel = form.AlarmMin,
                WarningMaxLevel = form.WarningMax,
                WarningMinLevel = form.WarningMin,
                EnableAlarmWarning = enabledByte,
            }).IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            if (_channelConfDbManager.IsClosed() && _channelConfDbManager.Open().IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            var alarmWarnEnable = Core.ModelsConvertExtension.ToByte(new[] { form.AlarmMaxEnable, form.AlarmMinEnable,
                    form.WarningMaxEnable, form.WarningMinEnable});

            if (_channelConfDbManager.Add((byte)form.Number, DateTime.Now.Ticks, form.AlarmMin,
                    form.AlarmMax, form.WarningMin, form.WarningMax, alarmWarnEnable).IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            var actionLog = _relayFacade.ActionLog;

            var relayActionLog = new List<(ActionType, int)>();
            foreach (var item in _relayFacade.ActionLog)
            {
                switch (item.Item1)
                {
                    case ActionType.Add:
                        relayActionLog.Add(item);
                        break;
                    case ActionType.Delete:
                        relayActionLog.RemoveAll(x => x.Item2 == item.Item2);
                        break;
                    case ActionType.Edit:
                        break;
                }
            }
            _relayFacade.ActionLog.Clear();

            _channelLog.LogAdd((byte)form.Number, form.Name);

            foreach (var item in relayActionLog)
            {
                _channelLog.LogRelayAdd((byte)form.Number, form.Name, item.Item2);
            }

            ConfigUpdated?.Invoke(this, new EventArgs());

            WriteData((byte)form.Number, 0d, 100);
            return new Result<int, ChannelError>(initModel.Id);
        }

        public void InitNewChannels()
        {
            if (_channelDbManager.IsClosed())
            {
                _channelDbManager.Open();
            }
            var channelsRes = _channelDbManager.GetAllByMarked(false);
            if (channelsRes.IsError)
            {
                return;
            }

            foreach (var marker in channelsRes.Data)
            {
                _channelConfDbManager.Add((byte)marker.Number, DateTime.Now.Ticks, marker.AlarmMinLevel,
                    marker.AlarmMaxLevel, marker.WarningMinLevel, marker.WarningMaxLevel, marker.EnableAlarmWarning);
            }
        }

        public Result<int, ChannelError> EditChannel(EditChannelForm form)
        {
            if (_channelDbManager.IsClosed() && _channelDbManager.Open().IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            if (IsConflictByNumber(form, form.Id))
            {
                return new Result<int, ChannelError>(ChannelError.ChannelNumberConflict, "conflict");
            }

            if (IsConflictByName(form, form.Id))
            {
                return new Result<int, ChannelError>(ChannelError.ChannelNameConflict, "name conflict");
            }
            var channel = GetChannel(form.Id).Data;
            var enabledByte = Core.ModelsConvertExtension.ToByte(new[] { form.AlarmMaxEnable, form.AlarmMinEnable,
                form.WarningMaxEnable, form.WarningMinEnable});

            var result = _channelDbManager.Edit(new ChannelConfData
            {
                Id = form.Id,

                DeviceId = form.DeviceId,
                Name = form.Name,
                Number = form.Number,
                ParamCode = form.ParameterCode,
                MeasureType = form.MeasureType,
                Color = form.Color,
                IsRecord = form.IsRecord,
                CreateDateTime = channel.CreationDateTime.Ticks,

                AlarmMaxLevel = form.AlarmMax,
                AlarmMinLevel = form.AlarmMin,
                WarningMaxLevel = form.WarningMax,
                WarningMinLevel = form.WarningMin,
                EnableAlarmWarning = enabledByte,
            });

            if (result.IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            if (_channelConfDbManager.IsClosed() && _channelConfDbManager.Open().IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            if (_channelConfDbManager.Add((byte)form.Number, DateTime.Now.Ticks, form.AlarmMin,
                    form.AlarmMax, form.WarningMin, form.WarningMax, enabledByte).IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            ConfigUpdated?.Invoke(this, new EventArgs());

            var device = _deviceDbManager.Get(form.DeviceId);

            _channelLog.LogEdit((byte)channel.Number, Helpers.ChannelSettingsHelper.CheckChangesWithValues(channel, form, device.Data?.Name));

            return new Result<int, ChannelError>(result.Data);
        }

        public Result<int, ChannelError> DeleteChannel(int id)
        {
            if (_channelDbManager.IsClosed() && _channelDbManager.Open().IsError)
            {
                return new Result<int, ChannelError>(ChannelError.InternalError, "internal error");
            }

            var channel = GetChannel(id);

            if (channel.IsError)
            {
                return new Result<int, ChannelError>(ChannelError.NotFound, "not found");
            }

            var ch = channel.Data;
            var settings = channel.Data.Settings;
            var enabledByte = Core.ModelsConvertExtension.ToByte(new[] { settings.AlarmMaxEnable, settings.AlarmMinEnable,
                    settings.WarningMaxEnable, settings.WarningMinEnable});

            // Ставил нули, чтобы блокировать данные (после удаления данные также не должны 
            // редактироваться/стираться)
            _channelConfDbManager.Add((byte)ch.Number, DateTime.Now.Ticks, settings.AlarmMinValue,
                settings.AlarmMaxValue, settings.WarningMinValue, settings.WarningMaxValue, enabledByte);
            _channelConfDbManager.Add((byte)channel.Data.Number, DateTime.Now.Ticks, 0, 0, 0, 0, 0);

            var channelNumber = channel.Data.Number;
            var result = _channelDbManager.MarkForDeletion(id);
            if (result.IsError)
            {
                return new Result<int, ChannelError>(
                    ChannelError.InternalError,
                    result.Message);
            }
            var deleteRelayNumbers = new List<int>();
            try
            {
                var relays = _relayFacade.GetRelaysByChannel(id);

                foreach (var relay in relays)
                {
                    deleteRelayNumbers.Add(relay.Number);
                    _relayFacade.DeleteRelay(relay.Id);
                }
            }
            catch (Exception ex)
            {
#if !DEBUG
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
#endif
            }

            ConfigUpdated?.Invoke(this, new EventArgs());
            if (!channel.IsError)
            {
                WriteData((byte)channelNumber, 0d, 101);
            }

            _alarmManager.UnregisterAlarm(TriggerKeyWrapper.AlarmMax(channelNumber));
            _alarmManager.UnregisterAlarm(TriggerKeyWrapper.AlarmMin(channelNumber));
            _alarmManager.UnregisterAlarm(TriggerKeyWrapper.WarningMax(channelNumber));
            _alarmManager.UnregisterAlarm(TriggerKeyWrapper.WarningMin(channelNumber));
            _alarmManager.UnregisterAlarm(TriggerKeyWrapper.Communication(channelNumber));

            _triggerFactory.Get(TriggerKeyWrapper.AlarmMax(channelNumber)).Reset();
            _triggerFactory.Get(TriggerKeyWrapper.AlarmMin(channelNumber)).Reset();
            _triggerFactory.Get(TriggerKeyWrapper.WarningMax(channelNumber)).Reset();
            _triggerFactory.Get(TriggerKeyWrapper.WarningMin(channelNumber)).Reset();
            _triggerFactory.Get(TriggerKeyWrapper.Communication(channelNumber)).Reset();

            foreach (var item in deleteRelayNumbers)
            {
                var relayTrigger = TriggerKeyWrapper.RelayCommunication(channelNumber, item);
                _alarmManager.UnregisterAlarm(relayTrigger);
                _triggerFactory.Get(relayTrigger).Reset();
            }



            // LOG
            _channelLog.LogDelete((byte)channelNumber, channel.Data.Name);
            
            return new Result<int, ChannelError>(result.Data);
        }

        private void WriteData(byte channelNumber, double value, int errorCode)
        {
            if (_dataManager.IsClosed())
            {
                _dataManager.Open();
            }
            _dataManager.Create(new Registrator.DAL.Db.Models.ChannelData(channelNumber, DateTime.Now.Ticks, value, errorCode));
        }

        public IReadOnlyList<byte> GetChannelNumbers()
        {
            if (_channelDbManager.IsClosed())
            {
                _channelDbManager.Open();
            }
            var channelsRes = _channelDbManager.GetAllByMarked(false);

            if (channelsRes.IsError)
            {
                return new byte[] { };
            }
            return channelsRes.Data.Select(x => (byte)x.Number).OrderBy(x => x).ToArray();
        }

        public Result<IEnumerable<Channel>, ChannelError> GetChannels()
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            if (_channelDbManager.IsClosed())
            {
                _channelDbManager.Open();
            }

            if (_deviceDbManager.IsClosed())
            {
                _deviceDbManager.Open();
            }

            if (_channelConfDbManager.IsClosed())
            {
                _channelConfDbManager.Open();
            }

            var channelsRes = _channelDbManager.GetAllByMarked(false);

            if (channelsRes.IsError)
            {
                return new Result<IEnumerable<Channel>, ChannelError>(ChannelError.InternalError, channelsRes.Message);
            }

            var channels = new List<Channel>();

            //get relays
            var allRelays = _relayFacade.GetAllRelays();

            var devicesRes = _deviceDbManager.GetAllByMarked(false);

            if (devicesRes.IsError || devicesRes.Data == null)
            {
#if !DEBUG
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("error get device: " + Newtonsoft.Json.JsonConvert.SerializeObject(devicesRes)));
#endif
                return new Result<IEnumerable<Channel>, ChannelError>(ChannelError.InternalError, devicesRes.Message);
            }

            foreach (var item in channelsRes.Data)
            {
                var lastData = GetLastData(item.Number);

                if (lastData.IsError)
                {
#if !DEBUG
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("error get channel: " + Newtonsoft.Json.JsonConvert.SerializeObject(lastData)));
#endif
                    continue;
                }

                var deviceConf = devicesRes.Data.FirstOrDefault(x => x.Id == item.DeviceId);

                if (deviceConf == null)
                {
#if !DEBUG
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("error get device"));
#endif

                    continue;
                }


                if (lastData.IsError)
                {
#if !DEBUG
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("error get channel: " + Newtonsoft.Json.JsonConvert.SerializeObject(lastData)));
#endif

                    continue;
                }

                var deviceType = _templateFacade.GetTemplateInfo(TemplateCode.Parse(deviceConf.TemplateCode)).Type;
                var device = deviceConf?.ToDevice(deviceType);

                var param = GetModbusParameterFromTemplate(device, item.ParamCode, _templateFacade);
                var channelDataStamp = _channelConfDbManager.GetLast(item.Number);

                var relays = GetRelayState(item.Id, allRelays);

                var channelModel = item.ToChannel(channelDataStamp.Data, device, relays, param,
                    lastData.Data.Value, lastData.Data.ErrorCode, lastData.Data.HasData);
                channels.Add(channelModel);
            }

            var channelModels = channels.OrderBy(x => x.Number).ToList();
            _communicator.CheckAlarmsAndWarning(channelModels);
            _communicator.CheckSensorError(channelModels);
            _communicator.CheckNotReadedAlarms(channelModels, allRelays);

            stopWatch.Stop();
            return new Result<IEnumerable<Channel>, ChannelError>(channelModels);
        }

        public Task<Result<IEnumerable<Channel>, ChannelError>> GetChannelsAsync()
        {
            return Task.Run(() =>
            {
                return GetChannels();
            });
        }

        public ChannelInitModel InitAddChannel()
        {
            _relayFacade.ActionLog.Clear();
            var id = Utils.Db.GenerateId();
            InitChannelIds.Add(id);
            return new ChannelInitModel(id);
        }

        public Result<Channel, ChannelError> GetChannel(int id)
        {
            if (_channelDbManager.IsClosed())
            {
                _channelDbManager.Open();
            }

            if (_deviceDbManager.IsClosed())
            {
                _deviceDbManager.Open();
            }

            if (_channelConfDbManager.IsClosed())
            {
                _channelConfDbManager.Open();
            }

            var channelRes = _channelDbManager.Get(id);

            if (channelRes.IsError)
            {
                return new Result<Channel, ChannelError>(ChannelError.NotFound, channelRes.Message);
            }

            var channel = channelRes.Data;
            var device = _deviceDbManager.Get(channel.DeviceId).Data;
            var deviceType = _templateFacade.GetTemplateInfo(TemplateCode.Parse(device.TemplateCode)).Type;
            var deviceConf = device?.ToDevice(deviceType);

            var parameter = GetModbusParameterFromTemplate(deviceConf, channel.ParamCode, _templateFacade);

            var lastData = GetLastData(channel.Number);
            var channelDataStamp = _channelConfDbManager.GetLast(channel.Number);

            var relays = GetRelayState(channel.Id);

            var m = channel.ToChannel(channelDataStamp.Data, deviceConf, relays, parameter, lastData.Data.Value, lastData.Data.ErrorCode, lastData.Data.HasData);

            var ch = _relayFacade.GetRelaysByChannel(m.Id);

            _communicator.CheckAlarmsAndWarning(new[] { m });
            _communicator.CheckSensorError(new[] { m });
            _communicator.CheckNotReadedAlarms(new[] { m }, ch);

            return new Result<Channel, ChannelError>(m);
        }

        internal ModbusParameter GetModbusParameterFromTemplate(DeviceConfig device, string paramCode, ITemplateManagmentFacade templateFacade)
        {
            try
            {
                var templateRes = templateFacade.GetTemplateInfo(device.TemplateCode);
                var template = templateFacade.LoadFullTemplate(device.TemplateCode).Data;
                var parameter = template.Parameters.Select(x => x.ToModbusParameter()).First(x => x.Code == paramCode);
                return parameter;
            }
            catch (Exception)
            {
                throw;
            }
        }

        private RelayState[] GetRelayState(int channel_id)
        {
            var channelRelays = _relayFacade.GetRelaysByChannel(channel_id);

            return ToRelayState(channelRelays);
        }

        private RelayState[] GetRelayState(int channel_id, IReadOnlyList<Relay> allRelays)
        {
            var channelRelays = allRelays.Where(x => x.ChannelId == channel_id);

            return ToRelayState(channelRelays);
        }

        private RelayState[] ToRelayState(IEnumerable<Relay> relays)
        {
            return relays
                .OrderBy(x => x.Number)
                .Select(x => x.ErrorCode == 0
                    ? (x.ValueToWrite ? RelayState.On : RelayState.Off)
                    : RelayState.Error)
                .ToArray();
        }

        private Result<(double Value, int ErrorCode, bool HasData)> GetLastData(int channelNumber)
        {
            if (_dataManager.IsClosed())
            {
                _dataManager.Open();
            }
            var lastDataRes = _dataManager.GetAllLastBeforeDate(channelNumber, DateTime.Now.Ticks, 1);

            var lastItem = lastDataRes.Data?.FirstOrDefault();

            var hasData = lastItem != null;
            var value = lastItem?.Value ?? 0;
            short errorCode = lastItem?.ErrorCode ?? 0;
            return new Result<(double Value, int ErrorCode, bool HasData)>(lastDataRes.IsError, lastDataRes.ErrorCode, lastDataRes.Message, (value, errorCode, hasData));
        }

        #endregion

        #region Common

        public Result<int> GetChannelsCount()
        {
            if (_channelDbManager.IsClosed() && _channelDbManager.Open().IsError)
            {
                return new Result<int>(1, "internal error");
            }

            var resultData = _channelDbManager.Count(false);

            if (resultData.IsError)
            {
                return new Result<int>(1, "internal error");
            }

            return new Result<int>(resultData.Data);
        }

        public Result<IEnumerable<int>> GetEmptyNumbers()
        {
            if (_channelDbManager.IsClosed() && _channelDbManager.Open().IsError)
            {
                return new Result<IEnumerable<int>>(1, "internal error");
            }
            var channelNumbers = new List<int>();
            for (int i = 0; i < 32; i++)
            {
                channelNumbers.Add(i + 1);
            }

            var channels = _channelDbManager.GetAllByMarked(false);

            if (channels.IsError)
            {
                return new Result<IEnumerable<int>>(1, "internal error");
            }

            foreach (var channel in channels.Data)
            {
                channelNumbers.Remove(channel.Number);
            }
            return new Result<IEnumerable<int>>(channelNumbers);
        }

        public IDictionary<string, bool> GetEmptyColorsForChannels()
        {
            if (_channelDbManager.IsClosed())
            {
                _channelDbManager.Open();
            }

            var channels = _channelDbManager.GetAllByMarked(false).Data;

            var colors = channels.Select(x => x.Color);

            var allColors = Singleton.Colors.ToList();

            var result = new Dictionary<string, bool>();

            foreach (var color in allColors)
            {
                result.Add(color, !colors.Any(x => x == color));
            }

            return result;
        }

        #endregion
    }
}
