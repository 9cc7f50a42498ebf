/*
 * Moves device configuration between the database and password-protected settings files.
 * GetConfigFiles lists the files with the rgcfg extension. Read imports a file, then replaces the
 * channel, device and relay configuration in the database with the imported one. Write either
 * saves a given settings unit or first loads all three configuration sets from the database. When
 * it loads them, it combines them with the supplied user templates before saving. Database access
 * goes through the single confDbManager chosen at construction.
 */
using Jalmenex.Base;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Exporter;
using Registrator.DAL.Importer;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Registrator.DAL.Sync
{
	public class SettingsSyncManager : ISettingsSyncManager
	{
		public const string FileExt = "rgcfg";

		private readonly IConfDbManager confDbManager;

		public SettingsSyncManager(IChannelDbManager channelDbManager, IDeviceDbManager deviceDbManager, IRelayDbManager relayDbManager)
		{
			// Builds the combined manager from the three managers, passing null as its fourth
			// argument.
			confDbManager = new ConfDbManager(channelDbManager, deviceDbManager, relayDbManager, null);
		}

		public SettingsSyncManager(IConfDbManager confDbManager)
		{
			this.confDbManager = confDbManager;
		}

		public Result<string[], DALError> GetConfigFiles(string path)
		{
			try
			{
				var di = new DirectoryInfo(path);
				// A missing directory returns SettingReadDirectoryError with an empty message
				// instead of throwing.
				if (!di.Exists)
					return new Result<string[], DALError>(DALError.SettingReadDirectoryError, string.Empty);
				var fileExt = string.Format(".{0}", FileExt);
				// Only the top directory is scanned, and the extension match is an exact string
				// comparison with ".rgcfg".
				var files = di
					.GetFiles()
					.Where(it => Path.GetExtension(it.FullName) == fileExt)
					.Select(it => it.FullName)
					.ToArray();
				return new Result<string[], DALError>(files);
			}
			catch (Exception e)
			{
				return new Result<string[], DALError>(DALError.SettingReadFilesError, e.Message);
			}
		}

		public Result<ISettingsData, DALError> Read(string path, string password)
		{
			// Only reachable through the second constructor given null.
			if (confDbManager == null)
				return new Result<ISettingsData, DALError>(DALError.SettingReadDatabaseError, "Не инициализированы базы данных конфигураций");

			var confImporter = new SettingsImporter();
			var result = confImporter.Read(path, password);
			if (result.IsError)
				return result;

			// The database is touched only after a successful import; a failed replace returns its
			// error code, and the settings are not returned.
			var res = confDbManager.Replace(result.Data.ConfData.ChannelConf, result.Data.ConfData.DeviceConf, result.Data.ConfData.RelayConf);
			if (res.IsError)
				return new Result<ISettingsData, DALError>(res.ErrorCode, res.Message);

			return result;
		}

		public Result<bool> IsExist(string path)
		{
			return new Result<bool>(File.Exists(path));
		}

		public DALResult Write(ISettingsData data, string path, string password)
		{
			var exporter = new SettingsExporter(false);
			return exporter.Write(data, path, password);
		}

		public DALResult Write(IEnumerable<IUserTemplateData> userTemplateData, string path, string password)
		{
			// The three GetAll calls run in order and the first failure is returned at once, so no
			// file is written unless all three succeed.
			var result = confDbManager.ChannelDbManager.GetAll();
			if (result.IsError)
				return DALResult.ConvertErrorResult(result);

			var res = confDbManager.DeviceDbManager.GetAll();
			if (res.IsError)
				return DALResult.ConvertErrorResult(res);

			var res1 = confDbManager.RelayDbManager.GetAll();
			if (res1.IsError)
				return DALResult.ConvertErrorResult(res1);

			var confData = new ConfData(result.Data, res.Data, res1.Data);

			var settingsData = new SettingsData(confData, userTemplateData);
			return Write(settingsData, path, password);
		}
	}
}
