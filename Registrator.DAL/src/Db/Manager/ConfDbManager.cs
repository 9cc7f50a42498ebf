/*
 * Groups the channel, device, relay and user database managers behind one object so they can be
 * opened, closed and checked together, and so the three configuration stores can be replaced or
 * cleared as one step. Open and Close walk the managers in the fixed order channel, device, relay,
 * user and skip any that are null. Replace and RemoveAll begin a transaction on the channel,
 * device and relay managers in that order, run the same operation on each, and commit all three
 * only after every step succeeded; on any failure they cancel every transaction begun so far. The
 * user manager takes no part in those two operations.
 */
using System;
using System.Collections.Generic;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class ConfDbManager : IConfDbManager
    {
        #region Private and public methods

        public string Path
        {
            get => throw new NotImplementedException(nameof(Path));
        }

        /// <summary>
        /// Reports closed as soon as any non-null manager is closed; with all four null it returns
        /// false.
        /// </summary>
        public bool IsClosed()
        {
            if (ChannelDbManager?.IsClosed() == true) return true;
            if (DeviceDbManager?.IsClosed() == true) return true;
            if (RelayDbManager?.IsClosed() == true) return true;
            if (UserDbManager?.IsClosed() == true) return true;
            return false;
        }

        public Result<bool> Open()
        {
            // A null manager is replaced by a new Result<bool>(false) so the chain moves on to the
            // next one.
            var result = ChannelDbManager?.Open() ?? new Result<bool>(false);
            // Stops at the first failing Open; managers opened earlier in the chain stay open.
            if (result.IsError) return result;

            result = DeviceDbManager?.Open() ?? new Result<bool>(false);
            if (result.IsError) return result;

            result = RelayDbManager?.Open() ?? new Result<bool>(false);
            if (result.IsError) return result;

            result = UserDbManager?.Open() ?? new Result<bool>(false);
            // The value returned is the user manager's result, so on success the earlier managers'
            // Data values are not reported.
            return result;
        }

        public void Close()
        {
            ChannelDbManager?.Close();
            DeviceDbManager?.Close();
            RelayDbManager?.Close();
            UserDbManager?.Close();
        }

        /// <summary>
        /// The four managers are set once in the constructor and may be null; IsClosed, Open and
        /// Close allow for that, while Replace and RemoveAll call the first three directly and need
        /// them non-null.
        /// </summary>
        public IChannelDbManager ChannelDbManager { get; }
        public IDeviceDbManager DeviceDbManager { get; }
        public IRelayDbManager RelayDbManager { get; }
        public IUserDbManager UserDbManager { get; }

        /// <summary>
        /// Замещает старые конфигурации на новые
        /// </summary>
        /// <param name="channelConf"></param>
        /// <param name="deviceConf"></param>
        /// <param name="relayConf"></param>
        /// <returns></returns>
        public DALResult Replace(IEnumerable<IChannelConfData> channelConf, IEnumerable<IDeviceConfData> deviceConf, IEnumerable<IRelayConfData> relayConf)
        {
            // Transactions are begun in channel, device, relay order, and each failure branch
            // cancels exactly those already begun; for example a relay BeginTransaction failure
            // cancels the channel and device transactions only.
            var channelTranslateResult = ChannelDbManager.BeginTransaction();
            if (channelTranslateResult.IsError) return DALResult.ConvertErrorResult(channelTranslateResult);

            var deviceTranslateResult = DeviceDbManager.BeginTransaction();
            if (deviceTranslateResult.IsError)
            {
                ChannelDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(deviceTranslateResult);
            }

            var relayTranslateResult = RelayDbManager.BeginTransaction();
            if (relayTranslateResult.IsError)
            {
                ChannelDbManager.CancelTransaction();
                DeviceDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(relayTranslateResult);
            }

            // The same second argument false is passed to each manager's Replace; the Data of each
            // success is a count that is summed into totalCount.
            var result = ChannelDbManager.Replace(channelConf, false);
            if (result.IsError)
            {
                ChannelDbManager.CancelTransaction();
                DeviceDbManager.CancelTransaction();
                RelayDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(result);
            }

            var totalCount = result.Data;

            result = DeviceDbManager.Replace(deviceConf, false);
            if (result.IsError)
            {
                ChannelDbManager.CancelTransaction();
                DeviceDbManager.CancelTransaction();
                RelayDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(result);
            }
            totalCount += result.Data;

            result = RelayDbManager.Replace(relayConf, false);
            if (result.IsError)
            {
                ChannelDbManager.CancelTransaction();
                DeviceDbManager.CancelTransaction();
                RelayDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(result);
            }
            totalCount += result.Data;

            // Commits run only after all three replaces succeeded, so a failure in the relay step
            // also undoes the channel and device replaces; for example counts 4, 2 and 1 give a
            // result of 7.
            ChannelDbManager.CommitTransaction();
            DeviceDbManager.CommitTransaction();
            RelayDbManager.CommitTransaction();

            return new DALResult(totalCount);
        }

        /// <summary>
        /// Clears the same three stores with the same transaction and cancel pattern as Replace,
        /// summing the counts returned by each RemoveAll.
        /// </summary>
        public DALResult RemoveAll()
        {
            var channelTranslateResult = ChannelDbManager.BeginTransaction();
            if (channelTranslateResult.IsError) return DALResult.ConvertErrorResult(channelTranslateResult);

            var deviceTranslateResult = DeviceDbManager.BeginTransaction();
            if (deviceTranslateResult.IsError)
            {
                ChannelDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(deviceTranslateResult);
            }

            var relayTranslateResult = RelayDbManager.BeginTransaction();
            if (relayTranslateResult.IsError)
            {
                ChannelDbManager.CancelTransaction();
                DeviceDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(relayTranslateResult);
            }

            var result = ChannelDbManager.RemoveAll();
            if (result.IsError)
            {
                ChannelDbManager.CancelTransaction();
                DeviceDbManager.CancelTransaction();
                RelayDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(result);
            }

            var totalCount = result.Data;

            result = DeviceDbManager.RemoveAll();
            if (result.IsError)
            {
                ChannelDbManager.CancelTransaction();
                DeviceDbManager.CancelTransaction();
                RelayDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(result);
            }
            totalCount += result.Data;

            result = RelayDbManager.RemoveAll();
            if (result.IsError)
            {
                ChannelDbManager.CancelTransaction();
                DeviceDbManager.CancelTransaction();
                RelayDbManager.CancelTransaction();
                return DALResult.ConvertErrorResult(result);
            }
            totalCount += result.Data;

            ChannelDbManager.CommitTransaction();
            DeviceDbManager.CommitTransaction();
            RelayDbManager.CommitTransaction();

            return new DALResult(totalCount);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Stores the managers as given, without checking them for null or opening them.
        /// </summary>
        public ConfDbManager(IChannelDbManager channelDbManager, IDeviceDbManager deviceDbManager, IRelayDbManager relayDbManager, IUserDbManager userDbManager)
        {
            ChannelDbManager = channelDbManager;
            DeviceDbManager = deviceDbManager;
            RelayDbManager = relayDbManager;
            UserDbManager = userDbManager;
        }

        #endregion
    }
}
