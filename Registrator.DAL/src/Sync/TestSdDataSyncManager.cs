/*
 * Serves sync data from an in-memory export set instead of databases. The base class receives null
 * for its four data managers and a configuration built from the given path and file type. The
 * overrides return channel configuration whole and filter data, data configuration and events by
 * timestamp.
 */
using Jalmenex.Base;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Registrator.DAL.Sync
{
	public class TestSdDataSyncManager : SdDataSyncManager
	{
		private IExportDataEx exportData;

		public TestSdDataSyncManager(ISdDataSyncListener listener, 
		IRegistratorInfo registratorInfo, IExportDataEx exportData, 
			FileType fileType = FileType.excel_zip, string path = null) : 
			base(listener, registratorInfo, null, null, null, null,
				new SdDataSyncConf(path, fileType) )
		{
			this.exportData = exportData;
		}

		protected override Result<IEnumerable<IChannelConfData>, DALError> GetChannelConfData()
		{
			return new Result<IEnumerable<IChannelConfData>, DALError>(exportData.ChannelConf);
		}

		protected override Result<IEnumerable<IChannelData>, DALError> GetData(long startTime, long endTime)
		{
			// The window is half-open: with start 100 and end 200, items at 100 and 199 are
			// included and one at 200 is not, so adjacent windows never share an item. Where is
			// deferred, so filtering runs when the result is enumerated.
			return new Result<IEnumerable<IChannelData>, DALError>(exportData.Data.Where(it => it.DateTime >= startTime && it.DateTime < endTime));
		}

		protected override Result<IEnumerable<IChannelDataConfData>, DALError> GetDataConfData(long startTime, long endTime)
		{
			return new Result<IEnumerable<IChannelDataConfData>, DALError>(exportData.DataConf.Where(it => it.DateTime >= startTime && it.DateTime < endTime));
		}

		protected override Result<IEnumerable<IEventData>, DALError> GetEventData(long startTime, long endTime)
		{
			return new Result<IEnumerable<IEventData>, DALError>(exportData.EventData.Where(it => it.DateTime >= startTime && it.DateTime < endTime));
		}
	}
}
