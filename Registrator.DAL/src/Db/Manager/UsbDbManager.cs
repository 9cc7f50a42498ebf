/*
 * Stores USB records that are looked up and removed by their Uuid column instead of the int Id.
 * Get follows IsCopyData: when it is set, Get returns a fresh UsbData from CreateData; otherwise
 * it returns the queried row object itself.
 */
using System;
using Jalmenex.Base;
using Registrator.DAL.Db.Models;

namespace Registrator.DAL.Db.Manager
{
    public sealed class UsbDbManager : SimpleDbManager<UsbData, IUsbData>, IUsbDbManager
    {
        /// <summary>
        /// path may be left null here, unlike in the other managers.
        /// </summary>
        public UsbDbManager(string path = null, bool isCopyData = false, bool isOpened = false)
            : base(path, isCopyData, isOpened)
        {
        }

        /// <summary>
        /// A missing Uuid is reported as DbDataIsNotFound instead of a null result.
        /// </summary>
        public Result<IUsbData> Get(string uuid)
        {
            try
            {
                if (IsClosed())
                {
                    return new Result<IUsbData>((int)DALError.DbIsClosed, "База данных закрыта.");
                }

                // Parameterized lookup by Uuid on the table named after the UsbData class.
                var item = Db.FindWithQuery<UsbData>("SELECT * FROM " + typeof(UsbData).Name + " WHERE Uuid = ?", uuid);

                if (item == null)
                {
                    return new Result<IUsbData>((int)DALError.DbDataIsNotFound, string.Format("Запись с идентификатором {0} в базе данных не найдена.", uuid));
                }

                var result = IsCopyData ? CreateData(item) : item as IUsbData;

                // If the chosen branch yields null, a copy of the row is returned instead, so a
                // record that was found is never returned as null.
                return new Result<IUsbData>(result ?? new UsbData(item));
            }
            catch (Exception e)
            {
                return new Result<IUsbData>((int)DALError.DbReadError, e.Message);
            }
        }

        public DALResult Remove(string uuid)
        {
            try
            {
                if (IsClosed())
                {
                    return new DALResult(DALError.DbIsClosed, "База данных закрыта.");
                }

                // Deletes every row with this Uuid. The result wraps RemoveBy's return value.
                return new DALResult(RemoveBy("Uuid", uuid));
            }
            catch (Exception e)
            {
                return new DALResult(DALError.DbRemoveError, e.Message);
            }
        }

        protected override IBaseDbData CreateDbData(IUsbData model)
        {
            return new UsbData(model);
        }

        protected override IUsbData CreateData(UsbData data)
        {
            return new UsbData(data);
        }
    }
}
