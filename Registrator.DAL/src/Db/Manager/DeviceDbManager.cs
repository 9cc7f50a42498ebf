/*
 * Keeps device connection settings in the DeviceConfData table, such as TCP and serial parameters,
 * protocol and timeouts. Deletion is soft: MarkForDeletion sets a flag, and RemoveOldAll deletes
 * flagged rows whose DeleteDateTime is older than a given tick value. GetAllByMarked, GetOldAll
 * and Count filter on that same flag. Each query method checks whether the database is closed and
 * turns exceptions into a DALError result carrying the exception message, so callers get error
 * codes instead of exceptions.
 */
using System;
using System.Collections.Generic;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class DeviceDbManager : SimpleDbManager<DeviceConfData, IDeviceConfData>, IDeviceDbManager
    {
        /// <summary>
        /// Adds the span's tick count to CreateDateTime on every row in one parameterized UPDATE. A
        /// negative span moves times back. For example, TimeSpan.FromHours(1) adds 36,000,000,000
        /// ticks. The result wraps the value Db.Execute returns.
        /// </summary>
        public Result<int> ShiftAllByTime(TimeSpan timeSpan)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<int>((int)DALError.DbIsClosed, GetDbClosedError());
                }
                var dateTicks = timeSpan.Ticks;

                return new Result<int>(Db.Execute("UPDATE DeviceConfData SET CreateDateTime = CreateDateTime + ?", dateTicks));
            }
            catch (Exception e)
            {
                return new Result<int>((int)DALError.DbWriteError, e.Message);
            }
        }

        public DALResult MarkForDeletion(int id)
        {
            try
            {
                if (IsClosed())
                {
                    return new DALResult(DALError.DbIsClosed, GetDbClosedError());
                }

                // The row is read first because the edit rewrites the whole record. Every stored
                // field is copied into a new DeviceConfData, and only the last argument, the
                // deletion flag, is set to true.
                var result = Get(id);

                if (result.IsError)
                {
                    // A failed lookup, such as an unknown id, is returned as its own error and
                    // nothing is edited.
                    return DALResult.ConvertErrorResult(result);
                }

                return DALResult.Convert(InnerEdit(new DeviceConfData(result.Data.Id, result.Data.Name,
                    result.Data.TcpAddress, result.Data.TcpPort, result.Data.Protocol, result.Data.Interface,
                    result.Data.TemplateCode, result.Data.Address, result.Data.SerialSpeed, result.Data.SerialSetup,
                    result.Data.ReadTimeout, result.Data.WriteTimeout, result.Data.AllowPacketRead,
                    result.Data.CreateDateTime, true)));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.DbWriteError, e.Message);
            }
        }

        public override Result<IEnumerable<IDeviceConfData>> GetAllByMarked(bool delete)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<IDeviceConfData>>((int)DALError.DbIsClosed, GetDbClosedError());
                }

                // Selects rows whose MarkForDeletion equals delete, so false returns the active
                // devices and true returns the flagged ones.
                return new Result<IEnumerable<IDeviceConfData>>(GetAllBy("MarkForDeletion", delete, true, 0));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<IDeviceConfData>>((int)DALError.DbReadError, e.Message);
            }
        }

        public override Result<IEnumerable<IDeviceConfData>> GetOldAll(long time)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IEnumerable<IDeviceConfData>>((int)DALError.DbIsClosed, GetDbClosedError());
                }

                // A non-positive time drops the age filter and returns every flagged row, whatever
                // its DeleteDateTime.
                if (time <= 0)
                {
                    return GetAllByMarked(true);
                }

                // The comparison is strict, so a row whose DeleteDateTime equals time is not
                // included.
                var oldDbTData = Db.Query<DeviceConfData>("SELECT * FROM DeviceConfData WHERE MarkForDeletion = ? AND DeleteDateTime < ?", true, time);

                return new Result<IEnumerable<IDeviceConfData>>(ConvertData(oldDbTData));
            }
            catch (Exception e)
            {
                return new Result<IEnumerable<IDeviceConfData>>((int)DALError.DbReadError, e.Message);
            }
        }

        public override DALResult RemoveOldAll(long time)
        {
            try
            {
                // Unlike GetOldAll, a non-positive time is refused here, with DbRemoveError and an
                // empty message, before the closed check. A zero cutoff therefore never deletes
                // all flagged rows.
                if (time <= 0)
                {
                    return new DALResult(DALError.DbRemoveError, "");
                }

                if (IsClosed())
                {
                    return new DALResult(DALError.DbIsClosed, GetDbClosedError());
                }

                // Deletes only flagged rows with DeleteDateTime below time. The result wraps the
                // value Execute returns.
                return new DALResult(Db.Execute("DELETE FROM DeviceConfData WHERE MarkForDeletion = ? AND DeleteDateTime < ?", true, time));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.DbRemoveError, e.Message);
            }
        }

        public override DALResult Count(bool marked)
        {
            try
            {
                if (IsClosed())
                {
                    return new DALResult(DALError.DbIsClosed, GetDbClosedError());
                }

                // Counts the rows whose MarkForDeletion equals marked and returns that value
                // inside a DALResult.
                return new DALResult(InnerCountBy("MarkForDeletion", marked, 0));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.DbReadError, e.Message);
            }
        }

        public DeviceDbManager(string path, bool isCopyData = false, bool isOpened = false)
            : base(path, isCopyData, isOpened)
        {
        }
        /// <summary>
        /// Converts a model into the stored row type when the inherited Create runs with IsCopyData
        /// set.
        /// </summary>
        protected override IBaseDbData CreateDbData(IDeviceConfData model)
        {
            return new DeviceConfData(model);
        }
        /// <summary>
        /// Copies a stored row into a new object that is handed out through the interface.
        /// </summary>
        protected override IDeviceConfData CreateData(DeviceConfData data)
        {
            return new DeviceConfData(data);
        }
    }
}
