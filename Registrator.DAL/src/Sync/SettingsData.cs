/*
 * Pairs a configuration bundle with the user template list as one settings unit that is written to
 * or read from a settings file.
 */
using Jalmenex.Base;
using Registrator.DAL.Db.Manager;
using System.Collections.Generic;
using System.IO.Compression;

namespace Registrator.DAL.Sync
{
	public class SettingsData : ISettingsData
	{
		public IConfData ConfData { get; }
		public IEnumerable<IUserTemplateData> UserTemplateData { get; }
		
		public SettingsData(IConfData confData, IEnumerable<IUserTemplateData> userTemplateData)
		{
			ConfData = confData;
			UserTemplateData = userTemplateData;
		}
	}
}
