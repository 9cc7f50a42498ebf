/*
 * Stores and reads relay configurations and the latest relay state in the database, and records
 * every configuration change. Each channel holds at most four relays, numbered 1 to 4, and adding
 * a relay takes the lowest free number. Adding, deleting and editing raise ConfigUpdated and write
 * an entry to the channel event log, or to ActionLog when the channel cannot be found. The relay,
 * relay-data and channel database managers are opened on demand by checking IsClosed before use.
 * New readings overwrite the latest record, and RemoveNotUsedRelayData rebuilds the table from the
 * latest records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.Core.EventLog;
using Registrator.Core.Models.RelayManagment;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;

namespace Registrator.Core
{
    public class RelayManagmentFacade : IRelayManagmentFacade, IRelayDataSaver
    {
        private IRelayDbManager _relayDbManager;
        private IRelayDataDbManager _relayDataDbManager;
        private IChannelDbManager _channelDbManager;
        private IChannelEventLog _channelEventLog;

        /// <summary>
        /// Holds actions whose channel was not found, so they could not go to the event log; each
        /// entry pairs the action with the relay number, and nothing in this class clears the list.
        /// </summary>
        public List<ValueTuple<ActionType, int>> ActionLog { get; } = new List<(ActionType, int)>();

        public event EventHandler ConfigUpdated;

        /// <summary>
        /// Relay numbers allowed within one channel; its length sets the per-channel limit that
        /// AddRelay enforces.
        /// </summary>
        private readonly int[] avialableNumbers = { 1, 2, 3, 4 };

        public RelayManagmentFacade(IRelayDbManager relayDbManager, IRelayDataDbManager relayDataDbManager, IChannelDbManager channelDbManager, IChannelEventLog channelEventLog)
        {
            _relayDbManager = relayDbManager;
            _relayDataDbManager = relayDataDbManager;
            _channelDbManager = channelDbManager;
            _channelEventLog = channelEventLog;
        }
        public void DropAll()
        {
            _relayDbManager.RemoveAll();
            _relayDataDbManager.RemoveAll();
        }

        /// <summary>
        /// Saves a reading by overwriting the newest record before now with the new time, value and
        /// error code, keeping its Id and RelayId. A new record is created only when none exists or
        /// the lookup fails. The error code is cast to short unchecked, so for example 70000 is
        /// stored as 4464.
        /// </summary>
        Result<bool, int> IRelayDataSaver.AddDataToDb(int relay_id, bool value, int errorCode)
        {
            if (_relayDataDbManager.IsClosed())
                if (_relayDataDbManager.Open().IsError)
                    return new Result<bool>(false);

            var lastData = _relayDataDbManager.GetAllLastBeforeDate(relay_id, DateTime.Now.Ticks, 1);

            if (!lastData.IsError && lastData.Data.Any())
            {
                var firstInListData = lastData.Data.First();
                return new Result<bool, int>(_relayDataDbManager.Edit(
                        new RelayData(firstInListData.Id, firstInListData.RelayId, DateTime.Now.Ticks, value,
                            (short)errorCode)).Error);
            }
            else
            {
                return new Result<bool, int>(_relayDataDbManager.Create(
                        new RelayData(relay_id, DateTime.Now.Ticks, value,
                            (short)errorCode)).Error);
            }
        }

        /// <summary>
        /// Shrinks relay data to the latest record of each configured relay. When the record count
        /// is not above the relay count, for example 3 records for 4 relays, nothing is touched.
        /// With 4 relays and 10 records, the newest record of each relay is kept in memory, the
        /// table is cleared and at most 4 records are created again under new ids. Records of
        /// relays no longer configured are dropped.
        /// </summary>
        public Result<bool, int> RemoveNotUsedRelayData(int maxCountsByRelay = 1)
        {
            if (_relayDataDbManager.IsClosed())
                if (_relayDataDbManager.Open().IsError)
                    return new Result<bool>(false);

            var tryOpenDbcMan = TryOpenDb();
            if (tryOpenDbcMan.IsError)
            {
                return new Result<bool, int>(tryOpenDbcMan.ErrorCode, tryOpenDbcMan.Message);
            }

            var relEntities = _relayDbManager.GetAll();
            if (relEntities.IsError)
            {
                return new Result<bool, int>(relEntities.ErrorCode, relEntities.Message);
            }

            var countGen = _relayDataDbManager.Count();
            if (countGen.IsError)
            {
                return new Result<bool, int>(countGen.ErrorCode, countGen.Message);
            }

            var dataCount = countGen.Data;


            var relCount = relEntities.Data.Count();
            if (dataCount <= relCount)
            {
                return new Result<bool, int>(true);
            }
            else
            {
                var dataToStay = new List<IRelayData>();
                foreach (var relay in relEntities.Data)
                {
                    var listResult = _relayDataDbManager.GetAllLastBeforeDate(relay.Id, DateTime.Now.Ticks, 1);
                    if (listResult.IsError)
                    {
                        return new Result<bool, int>(listResult.ErrorCode, listResult.Message);
                    }

                    if (listResult.Data.Any())
                    {
                        dataToStay.Add(listResult.Data.First());
                    }
                }

                // The kept records were read into memory above, so clearing the whole table first
                // does not lose them.
                var removeRes = _relayDataDbManager.RemoveAll();
                if (removeRes.IsError)
                {
                    return new Result<bool, int>(removeRes.ErrorCode, removeRes.Message);
                }

                foreach (var dataItem in dataToStay)
                {
                    _relayDataDbManager.Create(
                        new RelayData(dataItem.RelayId, dataItem.DateTime, dataItem.Value, dataItem.ErrorCode));
                }

                return new Result<bool, int>(true);
            }
        }

        /// <summary>
        /// Opens only the relay configuration database; callers open the relay-data database
        /// themselves.
        /// </summary>
        private Result<bool> TryOpenDb()
        {
            if (_relayDbManager.IsClosed())
                return _relayDbManager.Open();

            return new Result<bool>(true);
        }

        /// <summary>
        /// Creates a relay on the form's channel with a random id and the lowest free number, and
        /// returns the new id. If numbers 1 and 3 are taken, Except leaves 2 and 4, and 2 is used.
        /// If all four are taken, MaxCount is returned and nothing is written.
        /// </summary>
        public Result<int, RelayManagmentError> AddRelay(AddRelayForm form)
        {
            var tryOpenDbMan = TryOpenDb();
            if (tryOpenDbMan.IsError)
                return new Result<int, RelayManagmentError>(RelayManagmentError.InternalError, tryOpenDbMan.Message);

            var outpairId = Utils.Db.GenerateId();
            // GetRelaysByChannel returns an empty list on a database error, so in that case number
            // 1 is chosen.
            var existNumbers = GetRelaysByChannel(form.ChannelId).Select(x => (int)x.Number).ToArray();

            var avilableNums = avialableNumbers.Except(existNumbers);

            if (!avilableNums.Any())
                return new Result<int, RelayManagmentError>(RelayManagmentError.MaxCount, "max count");

            var num = avilableNums.First();


            var compRes = _relayDbManager.Create(new RelayConfData(outpairId, form.ChannelId, form.DeviceId,
                (byte)num,
                form.Expression.Serialize(), form.ParameterCode, -1));
            if (compRes.IsError)
            {
                return new Result<int, RelayManagmentError>(RelayManagmentError.InternalError, compRes.Message);
            }

            // The channel lookup comes after the relay is stored, so the log entry and
            // ConfigUpdated follow only a successful create.
            var channel_info = GetChannelInfo(form.ChannelId);
            if (channel_info.is_channel_exists)
                _channelEventLog.LogRelayAdd((byte)channel_info.number, channel_info.name, num);
            else
                ActionLog.Add((ActionType.Add, num));


            ConfigUpdated?.Invoke(this, new EventArgs());

            return new Result<int, RelayManagmentError>(outpairId);
        }

        /// <summary>
        /// The relay is read before it is removed so its number and channel can still be logged.
        /// The removal result is returned as is, while ConfigUpdated is raised whenever the
        /// database opened, even if the relay was not found.
        /// </summary>
        public Result<int> DeleteRelay(int relay_id)
        {
            var tryOpenDbMan = TryOpenDb();
            if (tryOpenDbMan.IsError)
                return new Result<int>(tryOpenDbMan.ErrorCode, tryOpenDbMan.Message);

            Result<IRelayConfData> relGenRes = _relayDbManager.Get(relay_id);
            var re = _relayDbManager.Remove(relay_id);
            if (!relGenRes.IsError)
            {
                var r_num = relGenRes.Data.Number;
                var channel_info = GetChannelInfo(relGenRes.Data.ChannelId);
                if (channel_info.is_channel_exists)
                    _channelEventLog.LogRelayDelete((byte)channel_info.number, channel_info.name, r_num);
                else
                    ActionLog.Add((ActionType.Delete, r_num));
            }

            ConfigUpdated?.Invoke(this, new EventArgs());

            return re;
        }

        /// <summary>
        /// Rewrites a relay from the form but keeps its stored number, so the number stays the same
        /// even when ChannelId changes. A missing relay returns error code 1. Otherwise the edit
        /// result is returned, and the log entry and ConfigUpdated happen whether or not the edit
        /// succeeded.
        /// </summary>
        public Result<int> EditRelay(EditRelayForm form)
        {
            var tryOpenDbMan = TryOpenDb();
            if (tryOpenDbMan.IsError)
                return Result<int>.ConvertErrorResult(tryOpenDbMan);


            var bkTermGenRes = _relayDbManager.Get(form.Id);
            if (bkTermGenRes.IsError)
                return new Result<int>(1, "not found");

            var r_num = bkTermGenRes.Data.Number;

            var result = _relayDbManager.Edit(new RelayConfData(form.Id, form.ChannelId, form.DeviceId, r_num,
                form.Expression.Serialize(), form.ParameterCode, -1));

            var channel_info = GetChannelInfo(form.ChannelId);
            if (channel_info.is_channel_exists)
                _channelEventLog.LogRelayEdit((byte)channel_info.number, channel_info.name, r_num);
            else
                ActionLog.Add((ActionType.Edit, r_num));


            ConfigUpdated?.Invoke(this, new EventArgs());

            return result;
        }

        public Result<Models.Relay, int> GetRelayById(int relay_id)
        {
            var tryOpenDbMan = TryOpenDb();
            if (tryOpenDbMan.IsError)
                return Result<Models.Relay>.ConvertErrorResult(tryOpenDbMan);

            var rel = _relayDbManager.Get(relay_id);
            if (rel.IsError)
            {
                return new Result<Models.Relay, int>(rel.Error);
            }

            if (_relayDataDbManager.IsClosed())
                _relayDataDbManager.Open();

            // A missing data record gives false and error code 0; a nonzero stored value reads as
            // true.
            var lastDataGenRes = _relayDataDbManager.GetLast(rel.Data?.Id ?? 0);

            var lastVal = Convert.ToBoolean(lastDataGenRes.Data?.Value ?? 0);
            var dataItem = lastDataGenRes.Data;
            var lastErrCode = dataItem == null ? (short)0 : dataItem.ErrorCode;

            return new Result<Models.Relay>(ToBlRelay(rel.Data, lastVal, lastErrCode));
        }

        /// <summary>
        /// Filters all relays by channel and attaches each relay's latest state. ToList runs the
        /// data lookups before returning. A database error yields an empty list, the same as a
        /// channel with no relays.
        /// </summary>
        public IEnumerable<Models.Relay> GetRelaysByChannel(int channel_id)
        {
            var tryOpenDbMan = TryOpenDb();
            if (tryOpenDbMan.IsError)
                return new Models.Relay[] { };

            var genericRel = _relayDbManager.GetAll();
            if (genericRel.IsError)
                return new Models.Relay[] { };

            var rels = genericRel.Data.Where(x => x.ChannelId == channel_id);

            if (_relayDataDbManager.IsClosed())
                _relayDataDbManager.Open();

            return rels.Select(x =>
                {
                    var lastDataGenRes = _relayDataDbManager.GetLast(x.Id);
                    var lastVal = Convert.ToBoolean(lastDataGenRes.Data?.Value ?? 0);
                    var dataItem = lastDataGenRes.Data;
                    var lastErrCode = dataItem == null ? (short)0 : dataItem.ErrorCode;

                    return ToBlRelay(x, lastVal, lastErrCode);
                })
                .ToList();
        }

        public IReadOnlyList<Models.Relay> GetAllRelays()
        {
            var tryOpenDbMan = TryOpenDb();
            if (tryOpenDbMan.IsError)
                return new Models.Relay[] { };

            var genericRel = _relayDbManager.GetAll();
            if (genericRel.IsError)
                return new Models.Relay[] { };

            var rels = genericRel.Data;
            if (_relayDataDbManager.IsClosed())
                _relayDataDbManager.Open();

            return rels.Select(x =>
                {
                    // Unlike GetRelayById and GetRelaysByChannel, this takes the newest record
                    // before now instead of calling GetLast. A failed lookup has null Data and
                    // reads as false with error code 0.
                    var dataMultList = _relayDataDbManager.GetAllLastBeforeDate(x.Id, DateTime.Now.Ticks, 1).Data;
                    var lastValItem = dataMultList?.FirstOrDefault();
                    var lastVal = Convert.ToBoolean(lastValItem?.Value ?? 0);
                    var lastErrCode = lastValItem == null ? (short)0 : lastValItem.ErrorCode;

                    return ToBlRelay(x, lastVal, lastErrCode);
                })
                .ToList();
        }

        /// <summary>
        /// Maps the stored configuration to the model, deserializing the expression text that
        /// AddRelay and EditRelay serialized.
        /// </summary>
        private Models.Relay ToBlRelay(IRelayConfData relayDbModel, bool lastValue, int lastErrorCode)
        {
            return new Models.Relay(relayDbModel.Id,
                relayDbModel.ChannelId,
                relayDbModel.DeviceId,
                relayDbModel.Number,
                relayDbModel.ParamCode,
                Models.Expression.Deserialize(relayDbModel.Expression),
                lastValue,
                lastErrorCode);
        }

        /// <summary>
        /// Returns one device id per relay, so a device used by several relays appears several
        /// times; a database that cannot be opened gives an empty list.
        /// </summary>
        public IEnumerable<int> GetAllDevicesUsedByRelays()
        {
            if (!TryOpenDb().IsError)
            {
                return _relayDbManager.GetAll().Data.Select(x => x.DeviceId)
                    .ToArray();
            }

            return new int[] { };
        }

        /// <summary>
        /// Returns the channel's number and name, or false with -1 and an empty name when the
        /// channel is missing or the lookup fails; callers cast the number to byte for logging.
        /// </summary>
        private (bool is_channel_exists, int number, string name) GetChannelInfo(int channel_id)
        {
            if (_channelDbManager.IsClosed())
            {
                _channelDbManager.Open();
            }

            var resGen = _channelDbManager.Get(channel_id);
            if (!resGen.IsError && resGen.Data != null)
            {
                return (true, resGen.Data.Number, resGen.Data.Name);
            }

            return (false, -1, string.Empty);
        }
    }
}
