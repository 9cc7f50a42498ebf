/*
 * Declares file-based sync from a source path or ISdDataSyncConf to a destination, along with
 * listing day files, checking file sizes and removing files within a date range.
 */
using Jalmenex.Base;
using Registrator.DAL.Exporter;
using System;
using System.Collections.Generic;

namespace Registrator.DAL.Sync
{
    public interface IFileDataSyncManager
    {
        bool IsRunning { get; }
        DALResult Sync(ISdDataSyncConf conf, string to);
        DALResult Sync(string from, string to);
        /// <summary>
        /// In this overload the date bounds are long values that default to 0, while the
        /// ISdDataSyncConf overload takes DateTime values.
        /// </summary>
        DALResult Sync(string from, string to, FileType fileType, long beginDate = 0, long endDate = 0);
        DALResult Sync(ISdDataSyncConf conf, string to, DateTime beginDate, DateTime endDate);
        Result<IEnumerable<IDayInfo>, DALError> Get(string path);
        DALResult CheckFiles(string outPath, DateTime date, FileType fileType, long minSize);
        DALResult RemoveFilesByPeriod(string path, DateTime beginDateTime, DateTime endDateTime);
    }
}
