/*
 * Loads journal events for a time range on a background task by combining two sources. Days more
 * than two days old are read one file per day through the USB facade, and recent days are read
 * from the event database. The database is opened if it is closed, and its rows are converted with
 * EventLogger.ToBlModel. A failure on one archive day is reported to crash tracking and that day
 * is skipped. A database error or any other exception returns an error result instead.
 */
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Jalmenex.Base;
using Registrator.Core.Models;
using Registrator.Core.Usb;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Registrator.Core.EventLog
{
    public class StoreEventLog : IStoreEventLog
    {
        public StoreEventLog(
             IEventDataDbManager dbManager,
             IUsbFacade usbFacade)
        {
            _usbFacade = usbFacade;
            _dbManager = dbManager;
        }

        IUsbFacade _usbFacade;
        IEventDataDbManager _dbManager;


        public virtual Task<ArchiveDataResult<IReadOnlyList<EventModel>>> GetLog(IProgress<int> progress, DateTime start, DateTime end, CancellationToken token)
        {
            return Task.Run(async () =>
            {
                try
                {

                    if (_dbManager.IsClosed())
                    {
                        _dbManager.Open();
                    }

                    List<EventModel> models = new List<EventModel>();

                    // The cutoff is midnight two days before today. For example, if today is the
                    // 10th, a start on the 8th or later reads only from the database.
                    if (start.Date < DateTime.Now.Date.AddDays(-2))
                    {
                        // Taking whole days from start.Date, start 1st and endDate 7th give 7
                        // days. The time of day of start and endDate does not change the
                        // count.
                        var endDate = end >= DateTime.Now.Date.AddDays(-2) ? DateTime.Now.Date.AddDays(-3) : end;
                        var days = (endDate.Date - start.Date).Days + 1;
                        for (var i = 0; i < days; i++)
                        {
                            try
                            {
                                // Cancellation is checked only before each archive day starts. A
                                // cancelled request returns DALError.Cancel and drops the days
                                // already collected.
                                if (token.IsCancellationRequested)
                                {
                                    return new ArchiveDataResult<IReadOnlyList<EventModel>>(DALError.Cancel, string.Empty);
                                }
                                // The date is built from start itself rather than start.Date, so
                                // it keeps start's time of day.
                                var date = start.AddDays(i);
                                var loadResult = await _usbFacade.ImportEventsDataFromFile(progress, date, token);
                                if (loadResult.IsError == false)
                                {
                                    models.AddRange(loadResult.Data);
                                }
                                else
                                {
                                    // A failed day is only tracked, and the loop moves on, so the
                                    // result can be missing whole days without reporting an error.
                                    Crashes.TrackError(new Exception($"Load Log error: {loadResult.Error.Code},  {loadResult.Error.Message}"));
                                }
                            }
                            catch (Exception e)
                            {
                                Crashes.TrackError(e);
                            }
                        }
                    }
                    // The database is queried only over the days not covered by the archive.
                    var dbStart = start.Date < DateTime.Now.Date.AddDays(-2) ? DateTime.Now.Date.AddDays(-2) : start;
                    var dbResult = _dbManager.GetAll(dbStart.Ticks, end.Ticks);
                    if (dbResult.IsError)
                    {
                        // A database error discards the archive events already loaded and passes
                        // the error code and message back to the caller.
                        return new ArchiveDataResult<IReadOnlyList<EventModel>>((DALError)dbResult.ErrorCode, dbResult.Message);
                    }

                    models.AddRange(dbResult.Data.Select(x => EventLogger.ToBlModel(x)));
                    return new ArchiveDataResult<IReadOnlyList<EventModel>>(models);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                    return new ArchiveDataResult<IReadOnlyList<EventModel>>(DALError.ExceptionError, e.Message);
                }
            });

        }

    }
}
