/*
 * Stores channel configuration rows in an SQLite table named ChannelConfData, building on the
 * generic SimpleDbManager for open state, Get by id, edits and counting. Every public method first
 * checks IsClosed, then reads or writes, and turns both error results and thrown exceptions into
 * Result or DALResult codes instead of letting them escape. Edits read the existing row, rebuild a
 * full ChannelConfData with one group of fields changed and pass it to InnerEdit. Rows are
 * soft-deleted by setting MarkForDeletion, and the purge queries later select or delete marked
 * rows whose DeleteDateTime ticks fall before a cutoff.
 */
using System;
using System.Collections.Generic;
using Jalmenex.Base;
using Jalmenex.Base.Db;
using Registrator.DAL.Db.Models;
using SQLite;

namespace Registrator.DAL.Db.Manager
{
    /// <summary>
    /// Closes the generic base over ChannelConfData as the stored row type and IChannelConfData as
    /// the type handed to callers; the two overrides at the end convert between them.
    /// </summary>
    public sealed class ChannelDbManager : SimpleDbManager<ChannelConfData, IChannelConfData>, IChannelDbManager
    {
        #region Private and public methods

        /// <summary>
        /// Returns the first row whose Number matches; a missing row is reported as DbDataIsNotFound
        /// rather than as a null result.
        /// </summary>
        public Result<IChannelConfData> GetByNumber(byte number)
        {
            try
            {
                // The closed check sits inside the try, so a closed database returns DbIsClosed
                // without touching Db.
                if (IsClosed()) return new Result<IChannelConfData>((int)DALError.DbIsClosed, GetDbClosedError());
                // The value is bound through the ? placeholder; since number is a byte, only
                // channels 0 to 255 can be looked up, and if several rows share a Number the first
                // one SQLite returns is used.
                var channelConf = Db.FindWithQuery<ChannelConfData>("SELECT * FROM ChannelConfData " + "WHERE Number = ?", number);

                // FindWithQuery yields null when no row matches, and this is turned into an error
                // so callers such as SetByNumber can stop on IsError alone.
                if (channelConf == null)
                    return new Result<IChannelConfData>((int)DALError.DbDataIsNotFound, string.Format("Запись с номером {0} в базе данных не найдена.", number));

                // The row is wrapped by the base CreateItem before being returned as the success
                // value.
                return new Result<IChannelConfData>(CreateItem(channelConf));
            }
            catch (Exception ex)
            {
                // Any failure while querying is reported as DbReadError carrying the exception
                // message.
                return new Result<IChannelConfData>((int)DALError.DbReadError, ex.Message);
            }
        }

        /// <summary>
        /// Редактирует запись по id
        /// </summary>
        /// <param name="id">id записи</param>
        /// <param name="alarmMinLevel">Минимальный порог превышения тревоги</param>
        /// <param name="alarmMaxLevel">Максимальный порог превышения тревоги</param>
        /// <param name="warningMinLevel">Минимальный порог превышения предупреждения</param>
        /// <param name="warningMaxLevel">Максимальный порог превышения предупреждения</param>
        /// <returns></returns>
        public DALResult Set(int id, double alarmMinLevel, double alarmMaxLevel,
            double warningMinLevel, double warningMaxLevel)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, GetDbClosedError());

                // Reads the current row by id through the base Get so that every field not being
                // edited can be copied back unchanged.
                var old = Get(id);
                // A missing id or a closed database stops here with the read error passed through,
                // before any write is tried.
                if (old.IsError) return DALResult.ConvertErrorResult(old);

                // EnableAlarmWarning, MarkForDeletion and DeleteDateTime are also taken from the
                // old row.
                return DALResult.Convert(InnerEdit(new ChannelConfData(
                    old.Data.Id,
                    old.Data.Number,
                    old.Data.Name,
                    old.Data.DeviceId,
                    old.Data.MeasureType,
                    old.Data.ParamCode,
                    old.Data.CreateDateTime,
                    alarmMinLevel,
                    alarmMaxLevel,
                    warningMinLevel,
                    warningMaxLevel,
                    old.Data.Color,
                    old.Data.IsRecord,
                    old.Data.EnableAlarmWarning,
                    old.Data.MarkForDeletion) { DeleteDateTime = old.Data.DeleteDateTime }));
            }
            catch (Exception ex)
            {
                // Exceptions thrown during the read step also land here, so they are reported as
                // DbWriteError rather than DbReadError.
                return new DALResult(DALError.DbWriteError, ex.Message);
            }
        }
        /// <summary>
        /// Same limit edit as Set, but the row is located by channel Number instead of Id; a Number
        /// with no row returns the DbDataIsNotFound error from GetByNumber.
        /// </summary>
        public DALResult SetByNumber(byte number, double alarmMinLevel, double alarmMaxLevel,
            double warningMinLevel, double warningMaxLevel)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, GetDbClosedError());

                // GetByNumber does its own closed check and error mapping, so its failure is only
                // converted and returned.
                var old = GetByNumber(number);
                if (old.IsError) return DALResult.ConvertErrorResult(old);

                // Apart from the four limits, every field including Id is copied from the found
                // row, so the edit targets that row's Id; for example channel 5 stored with Id 12
                // keeps Id 12 and only its alarm and warning levels change.
                return DALResult.Convert(InnerEdit(new ChannelConfData(
                    old.Data.Id,
                    old.Data.Number,
                    old.Data.Name,
                    old.Data.DeviceId,
                    old.Data.MeasureType,
                    old.Data.ParamCode,
                    old.Data.CreateDateTime,
                    alarmMinLevel,
                    alarmMaxLevel,
                    warningMinLevel,
                    warningMaxLevel,
                    old.Data.Color,
                    old.Data.IsRecord,
                    old.Data.EnableAlarmWarning,
                    old.Data.MarkForDeletion) { DeleteDateTime = old.Data.DeleteDateTime }));
            }
            catch (Exception ex)
            {
                // Exceptions from the lookup or the edit are both reported as DbWriteError.
                return new DALResult(DALError.DbWriteError, ex.Message);
            }
        }

        /// <summary>
        /// Сдвиг времени записи на указанное время
        /// </summary>
        /// <param name="timeSpan">Интервал времени</param>
        /// <returns></returns>
        public DALResult ShiftAllByTime(TimeSpan timeSpan)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, GetDbClosedError());
                // TimeSpan.Ticks are 100-nanosecond units, matching CreateDateTime being stored as
                // a tick count, so one hour adds 36,000,000,000 and a negative span moves rows
                // back.
                var ticks = timeSpan.Ticks;
                // One UPDATE shifts every row, marked or not; only CreateDateTime changes while
                // DeleteDateTime stays, and the affected row count from Execute becomes the result
                // value.
                return new DALResult(Db.Execute("UPDATE ChannelConfData SET CreateDateTime = CreateDateTime + ?", ticks));
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.DbWriteError, ex.Message);
            }
        }

        /// <summary>
        /// Помечает запись на удаление по номеру
        /// </summary>
        /// <param name="number">номер записи</param>
        /// <returns></returns>
        public DALResult MarkForDeletionByNumber(byte number)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, GetDbClosedError());

                // Looks the row up by channel number; an unknown number stops here with
                // DbDataIsNotFound.
                var old = GetByNumber(number);
                if (old.IsError) return DALResult.ConvertErrorResult(old);

                // Rebuilds the row unchanged except for the final MarkForDeletion argument, set to
                // true, so the row is flagged but kept in the table.
                return DALResult.Convert(InnerEdit(new ChannelConfData(
                    old.Data.Id,
                    old.Data.Number,
                    old.Data.Name,
                    old.Data.DeviceId,
                    old.Data.MeasureType,
                    old.Data.ParamCode,
                    old.Data.CreateDateTime,
                    old.Data.AlarmMinLevel,
                    old.Data.AlarmMaxLevel,
                    old.Data.WarningMinLevel,
                    old.Data.WarningMaxLevel,
                    old.Data.Color,
                    old.Data.IsRecord,
                    old.Data.EnableAlarmWarning,
                    true)));
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.DbWriteError, ex.Message);
            }
        }

        /// <summary>
        /// Помечает запись на удаление по номеру с указанием даты
        /// </summary>
        /// <param name="number">номер записи</param>
        /// <param name="date">дата создания</param>
        /// <returns></returns>
        public DALResult MarkForDeletionByNumber(byte number, DateTime date)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, GetDbClosedError());

                var old = GetByNumber(number);
                if (old.IsError) return DALResult.ConvertErrorResult(old);

                // Same rebuild as the overload above, with DeleteDateTime also set to date in
                // ticks; GetOldAll and RemoveOldAll compare that value against their cutoff, so a
                // row marked with a date before the cutoff is picked up by them.
                var confData = new ChannelConfData(
                    old.Data.Id,
                    old.Data.Number,
                    old.Data.Name,
                    old.Data.DeviceId,
                    old.Data.MeasureType,
                    old.Data.ParamCode,
                    old.Data.CreateDateTime,
                    old.Data.AlarmMinLevel,
                    old.Data.AlarmMaxLevel,
                    old.Data.WarningMinLevel,
                    old.Data.WarningMaxLevel,
                    old.Data.Color,
                    old.Data.IsRecord,
                    old.Data.EnableAlarmWarning,
                    true) { DeleteDateTime = date.Ticks };

                return DALResult.Convert(InnerEdit(confData));
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.DbWriteError, ex.Message);
            }
        }
        
        /// <summary>
        /// Flags the row with the given id for deletion, copying every other constructor field from
        /// the row read by Get.
        /// </summary>
        public DALResult MarkForDeletion(int id)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, GetDbClosedError());

                var old = Get(id);
                if (old.IsError) return DALResult.ConvertErrorResult(old);

                return DALResult.Convert(InnerEdit(new ChannelConfData(
                    old.Data.Id,
                    old.Data.Number,
                    old.Data.Name,
                    old.Data.DeviceId,
                    old.Data.MeasureType,
                    old.Data.ParamCode,
                    old.Data.CreateDateTime,
                    old.Data.AlarmMinLevel,
                    old.Data.AlarmMaxLevel,
                    old.Data.WarningMinLevel,
                    old.Data.WarningMaxLevel,
                    old.Data.Color,
                    old.Data.IsRecord,
                    old.Data.EnableAlarmWarning,
                    true)));
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.DbWriteError, ex.Message);
            }
        }

        #endregion

        #region Override methods

        /// <summary>
        /// Получить все записи определенного статуса
        /// </summary>
        /// <param name="delete">Статус записи</param>
        /// <returns></returns>
        public override Result<IEnumerable<IChannelConfData>> GetAllByMarked(bool delete)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IChannelConfData>>((int)DALError.DbIsClosed, GetDbClosedError());
                // GetAllBy filters on the MarkForDeletion column by name, so true returns
                // soft-deleted rows and false returns live ones.
                return new Result<IEnumerable<IChannelConfData>>(GetAllBy("MarkForDeletion", delete));
            }
            catch (Exception ex)
            {
                return new Result<IEnumerable<IChannelConfData>>((int)DALError.DbReadError, ex.Message);
            }
        }

        /// <summary>
        /// Returns the marked rows whose DeleteDateTime is older than time, with time given in
        /// ticks.
        /// </summary>
        public override Result<IEnumerable<IChannelConfData>> GetOldAll(long time)
        {
            try
            {
                if (IsClosed()) return new Result<IEnumerable<IChannelConfData>>((int)DALError.DbIsClosed, GetDbClosedError());
                // A cutoff of zero or less means no age limit and returns every marked row through
                // GetAllByMarked(true).
                if (time <= 0) return GetAllByMarked(true);

                // The comparison is strict: with time 1000, a row deleted at tick 999 is returned
                // and one at tick 1000 is not; unmarked rows are not returned whatever their date.
                var list = Db.Query<ChannelConfData>("SELECT * FROM ChannelConfData " +
                                                     "WHERE MarkForDeletion = ? AND DeleteDateTime < ?", true,
                    time);

                // ConvertData turns the raw table rows into the interface list.
                return new Result<IEnumerable<IChannelConfData>>(ConvertData(list));
            }
            catch (Exception ex)
            {
                return new Result<IEnumerable<IChannelConfData>>((int)DALError.DbReadError, ex.Message);
            }
        }

        public override DALResult RemoveOldAll(long time)
        {
            try
            {
                // Unlike GetOldAll, a non-positive cutoff is refused with DbRemoveError and an
                // empty message, so this DELETE never runs without a cutoff; the check comes
                // before the closed check, so it is returned even on a closed database.
                if (time <= 0) return new DALResult(DALError.DbRemoveError, "");
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, GetDbClosedError());
                // Deletes the same set GetOldAll(time) would return for a positive time, and the
                // affected row count becomes the result value.
                return new DALResult(Db.Execute("DELETE FROM ChannelConfData " +
                                                "WHERE MarkForDeletion = ? AND DeleteDateTime < ?", true, time));
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.DbRemoveError, ex.Message);
            }
        }

        public override DALResult Count(bool marked)
        {
            try
            {
                if (IsClosed()) return new DALResult(DALError.DbIsClosed, GetDbClosedError());
                // Counts rows by their MarkForDeletion value; the count from InnerCountBy is
                // passed through as the DALResult.
                return new DALResult(InnerCountBy("MarkForDeletion", marked));
            }
            catch (Exception ex)
            {
                return new DALResult(DALError.DbReadError, ex.Message);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// All three arguments go straight to the base constructor; nothing channel specific is set
        /// up here.
        /// </summary>
        public ChannelDbManager(string path, bool isCopyData = false, bool isOpened = false) : base(path, isCopyData, isOpened)
        {
        }

        #endregion

        #region Overrides manager methods
        /// <summary>
        /// Wraps a caller's model in a new table row object before the base writes it.
        /// </summary>
        protected override IBaseDbData CreateDbData(IChannelConfData model) => new ChannelConfData(model);
        /// <summary>
        /// The cast makes the call pick the constructor taking IChannelConfData, so callers get a
        /// new object built from the row rather than the row object itself.
        /// </summary>
        protected override IChannelConfData CreateData(ChannelConfData data) => new ChannelConfData((IChannelConfData)data);
        #endregion
    }
}
