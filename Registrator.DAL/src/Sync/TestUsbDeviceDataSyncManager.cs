/*
 * USB sync manager for tests, built either on database managers or on in-memory export data. Both
 * constructors set Path from the configuration, or to null when there is none.
 */
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;

namespace Registrator.DAL.Sync
{
	public class TestUsbDeviceDataSyncManager : BaseUsbDeviceDataSyncManager
	{
		public override string Path { get; }
		public TestUsbDeviceDataSyncManager(
			ISdDataSyncListener listener,
			IRegistratorInfo registratorInfo,
			IChannelDbManager channelDbManager, IDataDbManager dataDbManager, IDataConfDbManager dataConfDbManager, IEventDataDbManager eventDataDbManager, 
			ISdDataSyncConf conf = null, bool isOldCopyFiles = true) : base(
				listener, registratorInfo, channelDbManager, dataDbManager, dataConfDbManager, eventDataDbManager,
				new FileDataSyncManager(SyncPath.GetFileType(conf), isOldCopyFiles), null, conf)
		{
			Path = conf == null ? null : conf.Path;
		}

		public TestUsbDeviceDataSyncManager(ISdDataSyncListener listener, IRegistratorInfo registratorInfo, 
			IExportDataEx data,
			ISdDataSyncConf conf = null) : base(
				listener, new TestSdDataSyncManager(
					listener, registratorInfo, data, 
					conf == null ? FileType.excel_zip : conf.FileType, conf == null ? null : conf.Path),
				null, null, conf)
		{
			Path = conf == null ? null : conf.Path;
		}
	}
}
