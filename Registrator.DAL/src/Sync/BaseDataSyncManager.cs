/*
 * Finds date-named sync files in a directory (yyyy-MM-dd plus .xlsx, .zip or .csv) and decides
 * whether the newest one needs producing again. ListFiles merges the files of each date and keeps
 * a date only when every companion file required by the requested type exists. ListFilesByType
 * filters on a single extension. Both listings run under fileLock and go through the overridable
 * PlatformListFiles, and IsOldFiles builds on ListFilesByType. Date bounds are passed as ticks,
 * where zero means no bound and both ends are inclusive.
 */
using Jalmenex.Base;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Registrator.DAL.Sync
{
    public class BaseDataSyncManager
    {
        public const string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// Serialises the two listing methods across threads; IsOldFiles takes it again through
        /// ListFilesByType, which a Monitor lock allows on the same thread.
        /// </summary>
        protected readonly object fileLock = new object();

        public BaseDataSyncManager()
        {
        }

        /// <summary>
        /// Returns null rather than an empty sequence when the directory is missing, which lets
        /// ListFiles tell a missing directory from an empty one; the name sequence is lazy and is
        /// enumerated by the caller inside its lock.
        /// </summary>
        protected IEnumerable<string> PlatformListFiles(string dirPath)
        {
            var dir = new DirectoryInfo(dirPath);
            if (!dir.Exists)
            {
                return null;
            }
            return dir.GetFiles().Select(it => it.Name);
        }

        /// <summary>
        /// Virtual so the companion-file existence check used by ListFiles can be replaced in a
        /// subclass.
        /// </summary>
        protected virtual bool PlatformFileExist(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// 指定目录中，最新日期的excel和zip、csv是否匹配
        ///     判断是否需要重新运行
        /// </summary>
        protected Result<bool, DALError> IsOldFiles(string path, DateTime today, FileType fileType)
        {
            try
            {
                var fileList = ListFilesByType(path, fileType);
                // With no matching files at all, the day has never been produced, so a rerun is
                // reported.
                if (!fileList.Any())
                {
                    return (new Result<bool, DALError>(true));
                }
                // Names are yyyy-MM-dd sorted ordinally, which is chronological, so the last entry
                // is the newest date.
                string lastName = fileList.Last();
                // This parse cannot fail, because ListFilesByType only returns names that match
                // DateFormat; the parsed value always has a midnight time.
                DateTime lastDate = DateTime.ParseExact(lastName, DateFormat, null, DateTimeStyles.None);
                // Ticks are compared exactly, so today must also be a midnight value; for example,
                // 2019-06-20 14:00 never matches the file 2019-06-20 and always reports a rerun.
                if (today.Ticks != lastDate.Ticks)
                {
                    return (new Result<bool, DALError>(true));
                }
                // If the file vanishes after listing, reading Length throws, and the catch turns
                // that into SyncInError.
                var info = new FileInfo(SyncPath.GetFullName(path, lastDate, SyncPath.GetExt(fileType)));
                if (info.Length < 756) // 空一天记录的excel文件大小
                {
                    return new Result<bool, DALError>(true);
                }
                // The newest file is today's and is large enough, so nothing needs to run.
                return (new Result<bool, DALError>(false));
            }
            catch (Exception ex)
            {
                return (new Result<bool, DALError>(DALError.SyncInError, ex.Message));
            }
        }

        /// <summary>
        /// 指定目录中所有匹配的文件
        /// </summary>
        protected IList<string> ListFiles(string dirPath, FileType fileType, long beginDate = 0, long endDate = 0)
        {
            lock (fileLock)
            {
                // A null or empty path yields null, like a missing directory, while an existing
                // empty directory yields an empty list.
                if (string.IsNullOrEmpty(dirPath))
                {
                    return null;
                }
                var f1 = PlatformListFiles(dirPath);
                if (f1 == null)
                {
                    return null;
                }
                if (!f1.Any())
                {
                    return new List<string>();
                }
                // Extensions are stripped and duplicates removed, so 2019-06-20.xlsx, .zip and
                // .csv collapse into one candidate date; only ten-character names can match
                // yyyy-MM-dd.
                var f2 = f1.Select(it => Path.GetFileNameWithoutExtension(it)).Where(it => it.Length == 10).Distinct();
                var files = f2.OrderBy(it => it);
                var ret = new List<string>();
                foreach (var f in files)
                {
                    bool done = DateTime.TryParseExact(f, DateFormat, null, DateTimeStyles.None, out DateTime d);
                    if (!done)
                    {
                        continue;
                    }
                    // Both bounds are inclusive tick values, and zero disables a bound; with
                    // beginDate at 2019-06-20 midnight, 2019-06-19 is skipped and 2019-06-20 is
                    // kept.
                    if (beginDate > 0 && beginDate > d.Ticks)
                    {
                        continue;
                    }
                    if (endDate > 0 && endDate < d.Ticks)
                    {
                        continue;
                    }
                    // A date is kept only if every companion file demanded by fileType exists;
                    // each check below ANDs into isValid.
                    bool isValid = true;
                    // This is the path without an extension; SyncPath.GetName supplies the
                    // extension for each companion file checked below.
                    string file = Path.Combine(dirPath, f);
                    if (fileType == FileType.all || (fileType == FileType.excel_zip && (fileType & FileType.zip_csv) == FileType.zip_csv) || fileType == FileType.zip_csv)
                    {
                        string zipName = SyncPath.GetName(file, "zip");
                        isValid &= PlatformFileExist(zipName);
                    }
                    if (fileType == FileType.excel_csv && (fileType & FileType.csv) == FileType.csv || fileType == FileType.csv)
                    {
                        string csvName = SyncPath.GetName(file, "csv");
                        isValid &= PlatformFileExist(csvName);
                    }
                    // The excel probe is skipped once an earlier check has failed.
                    if (isValid && (fileType & FileType.excel) == FileType.excel)
                    {
                        string excelName = SyncPath.GetName(file, "xlsx");
                        isValid &= PlatformFileExist(excelName);
                    }
                    if (isValid)
                    {
                        ret.Add(f);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Unlike ListFiles, this handles exactly one of excel, zip_csv or csv by extension alone,
        /// with no companion checks; it returns an empty list for a missing directory and for any
        /// other fileType.
        /// </summary>
        protected IList<string> ListFilesByType(string dirPath, FileType fileType, long beginDate = 0, long endDate = 0)
        {
            lock (fileLock)
            {
                var list = PlatformListFiles(dirPath);
                if (list == null)
                {
                    return new List<string>();
                }
                if (!list.Any())
                {
                    return new List<string>();
                }

                if (fileType == FileType.excel)
                {
                    // Sorting the full names orders them by date because every kept name shares
                    // one extension; the returned entries are bare dates without the extension.
                    return list.Where(it => // filter
                    {
                        if (Path.GetExtension(it) != ".xlsx")
                        {
                            return false;
                        }
                        string name = Path.GetFileNameWithoutExtension(it); // 2019-06-20.xlsx => 2019-06-20
                        if (name.Length == 10 && DateTime.TryParseExact(name, DateFormat, null, DateTimeStyles.None, out DateTime date))
                        {
                            // These are the same inclusive tick bounds as in ListFiles, with zero
                            // meaning no bound.
                            if (beginDate > 0 && beginDate > date.Ticks || endDate > 0 && endDate < date.Ticks)
                            {
                                return false;
                            }
                            return true;
                        }
                        return false;
                    }).OrderBy(it => it).Select(it => Path.GetFileNameWithoutExtension(it)).ToList();
                }
                // Here zip_csv is matched by the .zip file alone, with no check that a csv exists.
                if (fileType == FileType.zip_csv)
                {
                    return list.Where(it => // filter
                    {
                        if (Path.GetExtension(it) != ".zip")
                        {
                            return false;
                        }
                        string name = Path.GetFileNameWithoutExtension(it); // 2019-06-20.zip => 2019-06-20
                        if (name.Length == 10 && DateTime.TryParseExact(name, DateFormat, null, DateTimeStyles.None, out DateTime date))
                        {
                            if (beginDate > 0 && beginDate > date.Ticks || endDate > 0 && endDate < date.Ticks)
                            {
                                return false;
                            }
                            return true;
                        }
                        return false;
                    }).OrderBy(it => it).Select(it => Path.GetFileNameWithoutExtension(it)).ToList();
                }
                if (fileType == FileType.csv)
                {
                    return list.Where(it => // filter
                    {
                        if (Path.GetExtension(it) != ".csv")
                        {
                            return false;
                        }
                        string name = Path.GetFileNameWithoutExtension(it); // 2019-06-20.csv => 2019-06-20
                        if (name.Length == 10 && DateTime.TryParseExact(name, DateFormat, null, DateTimeStyles.None, out DateTime date))
                        {
                            if (beginDate > 0 && beginDate > date.Ticks || endDate > 0 && endDate < date.Ticks)
                            {
                                return false;
                            }
                            return true;
                        }
                        return false;
                    }).OrderBy(it => it).Select(it => Path.GetFileNameWithoutExtension(it)).ToList();
                }
                return new List<string>();
            }
        }
    }
}
