/*
 * Builds synchronization file names and paths from a directory, a base name or a date, and a file
 * type or explicit extension. It also picks the file type from a sync configuration. Date-based
 * names come from the ToFileDateString extension, and most overloads funnel into GetFullName(path,
 * name, ext). That overload gives Path.Combine(path, "name.ext"), so ("dir", "log", FileType.csv)
 * yields Path.Combine("dir", "log.csv").
 */
using Jalmenex.Base.Extensions;
using System;
using System.IO;

namespace Registrator.DAL.Sync
{
	public static class SyncPath
	{
		public const string RootDir = "wp_registrator_data";

		/// <summary>
		/// A null configuration falls back to excel_zip.
		/// </summary>
		public static FileType GetFileType(ISdDataSyncConf conf) => conf == null ? FileType.excel_zip : conf.FileType;

		public static string GetFullName(string path, string name, FileType fileType) => GetFullName(path, name, GetExt(fileType));

		public static string GetFullName(string path, DateTime dateTime, FileType fileType) => GetFullName(path, dateTime.ToFileDateString(), GetExt(fileType));
		public static string GetFullName(string path, DateTime dateTime, string ext) => GetFullName(path, dateTime.ToFileDateString(), ext);
		public static string GetFullName(string path, string name, string ext) => Path.Combine(path, $"{name}.{ext}");
		/// <summary>
		/// Unlike the other overloads, no extension is added.
		/// </summary>
		public static string GetFullName(string fullDirName, DateTime dateTime) => Path.Combine(fullDirName, dateTime.ToFileDateString());
		public static string GetName(string name, FileType fileType) => GetName(name, GetExt(fileType));
		public static string GetName(string name, string ext) => $"{name}.{ext}";

		public static string GetExt(FileType fileType)
		{
			switch (fileType)
			{
				case FileType.csv:
					return "csv";
				case FileType.excel:
					return "xlsx";
				case FileType.zip_csv:
					return "zip";
				default:
					return string.Empty;
			}
		}
	}
}
