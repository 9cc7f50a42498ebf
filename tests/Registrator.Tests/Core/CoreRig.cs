/*
 * Builds the registrator core for integration tests. It opens ten database managers on files in a
 * fresh temporary folder and wires the template, user, event, alarm, relay, settings and managment
 * objects to them, with test implementations for file access, USB and serial ports. A test
 * constructs a CoreRig, adds Modbus TCP modules and channels through the same facade calls the app
 * makes, and calls Start to begin polling. It then waits on the queue of channel lists that each
 * OnChannelsUpdated event fills. Dispose stops polling, clears Core's static channel cache, closes
 * the databases and removes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.Base;
using Modbus.IO;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Core.EventLog;
using Registrator.Core.Managment;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.Core.Service;
using Registrator.Core.Settings;
using Registrator.Core.Templates;
using Registrator.Core.Triggers;
using Registrator.Core.Usb;
using Registrator.Core.Users;
using Registrator.DAL;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Sync;
using Xunit;
using FileInfo = Registrator.Core.Service.FileInfo;

namespace Registrator.Tests.Core
{
    /// <summary>
    /// The tests that run the registrator share Core's static channel cache, so they run one at a time.
    /// </summary>
    [CollectionDefinition("Core registrator", DisableParallelization = true)]
    public class CoreRegistratorCollection
    {
    }

    /// <summary>
    /// Core built the way Registrator.Droid's Setup builds it (databases in a temp folder, the same constructors
    /// and arguments), with Core's own constructors where Setup's call has another shape.
    /// </summary>
    internal sealed class CoreRig : IDisposable
    {
        /// <summary>
        /// Created at field initialisation, before the constructor body runs, so OpenDatabases and
        /// the file services can place their files in it. Each rig gets its own folder, so two rigs
        /// never share database files.
        /// </summary>
        public readonly string Root = Directory.CreateTempSubdirectory("core").FullName;

        /// <summary>
        /// The managers are public so tests can query the stores directly; PollingTests, for
        /// example, reads stored readings from DataDb.
        /// </summary>
        public DeviceDbManager DeviceDb;
        public ChannelDbManager ChannelDb;
        public DataConfDbManager ChannelConfDb;
        public DataDbManager DataDb;
        public RelayDbManager RelayDb;
        public RelayDataDbManager RelayDataDb;
        public EventDataDbManager EventDataDb;
        public TriggerDbManager TriggerDb;
        public AlarmDbManager AlarmDb;
        public UserDbManager UserDb;

        /// <summary>
        /// Rooted at Root itself, while templates and system settings get their own TestFileService
        /// on the "templates" and "info" subfolders.
        /// </summary>
        public TestFileService FileService;
        public TemplateManagmentFacade Templates;
        public UserManager Users;
        public EventLogger EventLogger;
        public AlarmManager Alarms;
        public RelayManagmentFacade Relays;
        public ManagmentFacade Managment;
        public SettingsFacade Settings;
        /// <summary>
        /// Created at field initialisation so the constructor can hand the same instance to
        /// Communicator, HistoryManager and ManagmentFacade.
        /// </summary>
        public readonly TestUsbFacade Usb = new TestUsbFacade();

        /// <summary>
        /// The OnChannelsUpdated handler fills this queue and WaitReading drains it, and
        /// ConcurrentQueue lets the two run on different threads.
        /// </summary>
        public readonly ConcurrentQueue<List<Channel>> Readings = new ConcurrentQueue<List<Channel>>();

        public CoreRig()
        {
            // The databases come first because nearly every manager built below takes one of them.
            OpenDatabases();
            FileService = new TestFileService(Root);

            // Shipped templates are read from embedded resources under this prefix, while user
            // templates are written to Root/templates, the folder TemplateTests reads back with a
            // fresh manager.
            var templateLoader = new TemplatesLoader(new ResourceContentService("Registrator.Core.EmbeddedResource"), "TemplatesList.json");
            var templateManager = new EditableTemplateManager(new TestFileService(Path.Combine(Root, "templates")));
            // On a template change the callback restarts polling. It uses ?. because Managment is
            // assigned only at the end of the constructor, so a change made before that point does
            // nothing here.
            Templates = new TemplateManagmentFacade(templateLoader, templateManager, DeviceDb, ChannelDb,
                () => { Managment?.RestartUpdate(); });

            var systemSettings = new SystemSettings(new TestFileService(Path.Combine(Root, "info")), "system_settings.json", "reset_counter.json");
            // Users must exist before the EventLogger below, whose callback reads it. The built-in
            // admin is created with this name and password, and a later default password does not
            // replace it (see UsersAndGroupsTests).
            Users = new UserManager(UserDb, FileService, "Администратор", "34567");

            var confDbAll = new ConfDbManager(ChannelDb, DeviceDb, RelayDb, null);
            // SettingsSyncManager works over a combined view of the channel, device and relay
            // stores.
            Settings = new SettingsFacade(new SettingsSyncManager(confDbAll), FileService, Templates, systemSettings);
            // Set before polling starts, because the rig's Start hands these same Settings to
            // StartUpdate.
            Settings.SetRequestPeriod(1, false);

            // Gives each logged event its author. While a user is signed in this is that user's Id
            // and Name; otherwise it is 0 with a fixed label.
            EventLogger = new EventLogger(EventDataDb, () =>
            {
                var user = Users.ActualUser;
                if (!Users.IsLogged)
                {
                    return (0, "Не авторизован");
                }

                return (user.Id, user.Name);
            });
            // Init comes after the EventLogger exists because user events are written through
            // UserEventLog over it.
            Users.Init(new UserEventLog(EventLogger));

            // The three event logs share one EventLogger, so all their entries land in the single
            // events database.
            var mainEventLog = new MainEventLog(EventLogger);
            var channelEventLog = new ChannelEventLog(EventLogger);
            var deviceEventLog = new DeviceEventLog(EventLogger);

            Alarms = new AlarmManager(AlarmDb, mainEventLog);
            var triggerFactory = new TriggerFactory(TriggerDb);
            Relays = new RelayManagmentFacade(RelayDb, RelayDataDb, ChannelDb, channelEventLog);

            // One NoSerialFacade goes to both Communicator and ManagmentFacade, so any attempt to
            // open a serial port fails.
            var serialFacade = new NoSerialFacade();
            var communicator = new Communicator(DeviceDb, ChannelDb, DataDb, Relays, serialFacade, mainEventLog, triggerFactory, Alarms, Usb);
            var deviceManager = new DeviceManager(DeviceDb, ChannelDb, Templates, Relays, deviceEventLog, InterfacePort.USBCOM1, 502);
            var channelManager = new ChannelManager(DeviceDb, ChannelDb, DataDb, ChannelConfDb, communicator, Templates, Relays,
                channelEventLog, Alarms, triggerFactory, deviceManager);
            // Passing the method group means the history manager asks channelManager for the
            // current channel numbers each time, not a copy taken now.
            var historyManager = new HistoryManager(ChannelDb, ChannelConfDb, DataDb, Usb, channelManager.GetChannelNumbers);

            // Start is chained and the facade it returns is kept; the rig's own Start begins
            // polling with the rig's settings.
            Managment = new ManagmentFacade(DeviceDb, ChannelDb, ChannelConfDb, DataDb, Templates, Relays, Usb, serialFacade,
                    Alarms, triggerFactory, mainEventLog, deviceManager, channelManager, historyManager, new GraphManager(), communicator)
                .Start();
            // Each event enqueues its own list built with ToList, so WaitReading inspects a
            // snapshot of that cycle.
            Managment.OnChannelsUpdated += (s, channels) => Readings.Enqueue(channels.ToList());
            // Core keeps its channel cache in a static, shared by every rig in the collection, so
            // it is cleared once this rig's core is built.
            ChannelsCacheAdapter.InvalidateCache();
        }

        private void OpenDatabases()
        {
            // Every database file path is resolved under Root.
            string db(string name) => Path.Combine(Root, name);
            DeviceDb = new DeviceDbManager(db("device.db"));
            ChannelDb = new ChannelDbManager(db("channel.db"));
            ChannelConfDb = new DataConfDbManager(db("channel_conf.db"));
            DataDb = new DataDbManager(db("data.db"));
            RelayDb = new RelayDbManager(db("relay.db"));
            RelayDataDb = new RelayDataDbManager(db("relay_data.db"));
            EventDataDb = new EventDataDbManager(db("events_data.db"));
            // As in Setup, the trigger store shares the event data file.
            TriggerDb = new TriggerDbManager(db("events_data.db"));
            AlarmDb = new AlarmDbManager(db("alarms.db"));
            UserDb = new UserDbManager(db("users.db"));

            // The managers are all constructed before any is opened, and EventDataDb and TriggerDb
            // open the same file.
            DeviceDb.Open();
            ChannelDb.Open();
            ChannelConfDb.Open();
            DataDb.Open();
            RelayDb.Open();
            RelayDataDb.Open();
            EventDataDb.Open();
            TriggerDb.Open();
            AlarmDb.Open();
            UserDb.Open();
        }

        /// <summary>An input module over Modbus TCP on 127.0.0.1 with a user template holding the given parameters.</summary>
        public int AddTcpModule(string name, int port, DeviceFilter filter, string templateCode, params ModbusParameter[] parameters)
        {
            // Each call makes a new temporary user template based on templateCode, and its
            // FullCode identifies it in every later template call.
            var code = Templates.CreateTempUserTemplate(templateCode);
            // Each addition is asserted, so a rejected parameter stops the test with its message.
            // With no parameters the module gets an empty template.
            foreach (var parameter in parameters)
            {
                var added = Templates.AddParameter(code.FullCode, parameter);
                Assert.False(added.IsError, added.Message);
            }

            return AddTcpModule(name, port, filter, code);
        }

        /// <summary>A module on a user copy of a shipped template, made as the module screens make it.</summary>
        public int AddTcpModuleFromTemplate(string name, int port, DeviceFilter filter, string templateCode)
        {
            // The shipped template is loaded only for its parameter list, which AddParameters
            // copies into the new user copy in one call.
            var template = Templates.LoadTemplate(templateCode);
            Assert.False(template.IsError, template.Message);
            var code = Templates.CreateTempUserTemplate(templateCode);
            var added = Templates.AddParameters(code.FullCode, template.Data.Parameters);
            Assert.False(added.IsError, added.Message);
            return AddTcpModule(name, port, filter, code);
        }

        private int AddTcpModule(string name, int port, DeviceFilter filter, TemplateCode code)
        {
            var result = Managment.AddDevice(new AddDeviceForm
            {
                Name = name,
                Protocol = Protocol.ModbusTCP,
                Address = 1,
                TcpAddress = "127.0.0.1",
                TcpPort = (uint)port,
                ReadTimeout = 2000,
                WriteTimeout = 2000,
                TemplateCode = code,
            }, filter);
            Assert.False(result.IsError, result.Message);
            // Data is the new device's id, which callers pass to AddChannel as deviceId.
            return result.Data;
        }

        public int AddChannel(int number, int deviceId, string parameterCode,
            double alarmMin = 0, double alarmMax = 0, double warningMin = 0, double warningMax = 0,
            bool alarmMinEnable = false, bool alarmMaxEnable = false, bool warningMinEnable = false, bool warningMaxEnable = false)
        {
            // The object from InitAddChannel is passed back into AddChannel, so every added
            // channel starts from its own fresh init.
            var init = Managment.InitAddChannel();
            // The channel is named "Канал " plus its number and has a fixed colour. All four
            // limits default to 0 with every enable flag off.
            var result = Managment.AddChannel(init, new AddChannelForm("Канал " + number, deviceId, number, parameterCode, true,
                "#FF0000", "", alarmMin, alarmMax, warningMin, warningMax, alarmMinEnable, alarmMaxEnable, warningMinEnable, warningMaxEnable));
            Assert.False(result.IsError, result.Message);
            // The returned id is the channel id; RelayTests passes it as the relay's ChannelId.
            return result.Data;
        }

        /// <summary>
        /// Both byte-order arguments are BigEndian. PollingTests writes the high word first and,
        /// for example, expects 0xFFFF, 0xFFFE to read back as Int32 -2. The name is stored under
        /// "ru-RU" as the code itself, and write defaults to None.
        /// </summary>
        public static ModbusParameter Holding(string code, ushort address, Registrator.Core.Common.DataType type,
            int precision = 0, double multiplier = 1, ModbusWriteFunction write = ModbusWriteFunction.None)
            => new ModbusParameter(code, address, new Dictionary<string, string> { { "ru-RU", code } }, type,
                ModbusReadFunction.ReadHoldingRegisters, write,
                MiscUtil.Conversion.Endianness.BigEndian, MiscUtil.Conversion.Endianness.BigEndian, false, 0, precision, multiplier);

        public void Start() => Managment.StartUpdate(Settings);

        /// <summary>Waits (bounded) for a polling cycle whose channels satisfy the condition.</summary>
        public List<Channel> WaitReading(Func<List<Channel>, bool> condition, int seconds = 8)
        {
            // The deadline bounds the whole wait; with the default of 8 seconds and 50 ms pauses
            // that is roughly 160 passes.
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            List<Channel> last = null;
            while (DateTime.UtcNow < deadline)
            {
                // Each pass drains every queued cycle in arrival order. Cycles that fail the
                // condition are dropped, so a later call sees only newer ones.
                while (Readings.TryDequeue(out var channels))
                {
                    last = channels;
                    // The first match is returned and anything queued after it stays. If three
                    // cycles are queued and the second matches, the first is dropped, the second
                    // is returned and the third waits for the next call.
                    if (condition(channels))
                    {
                        return channels;
                    }
                }

                // An empty queue means no new cycle yet, so the loop pauses before checking again.
                Thread.Sleep(50);
            }

            // Assert.Fail throws, so the return below is never reached. The message lists the last
            // cycle's channel numbers, values and error codes.
            Assert.Fail("no polling cycle met the condition; last: "
                + (last == null ? "none" : string.Join("; ", last.Select(c => $"{c.Number}={c.Value} err {c.ErrorCode}"))));
            return null;
        }

        /// <summary>
        /// Used for state that does not come through Readings, such as the registers a relay rule
        /// writes on a Modbus slave.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, string what, int seconds = 8)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (DateTime.UtcNow < deadline)
            {
                if (condition())
                {
                    return;
                }

                Thread.Sleep(50);
            }

            Assert.Fail("timed out waiting for " + what);
        }

        public void Dispose()
        {
            // Polling is stopped first so no cycle touches the databases while they close. The
            // bool from Wait is ignored, so teardown continues even after the 10-second limit.
            Managment?.StopUpdate().Wait(TimeSpan.FromSeconds(10));
            // Clears the static cache again so the next test in the collection does not start from
            // this rig's channels.
            ChannelsCacheAdapter.InvalidateCache();
            // The ?. skips any manager that was never assigned.
            foreach (var db in new Jalmenex.Base.Db.IDbManager[] { DeviceDb, ChannelDb, ChannelConfDb, DataDb, RelayDb, RelayDataDb, EventDataDb, TriggerDb, AlarmDb, UserDb })
            {
                db?.Close();
            }

            try
            {
                // An IOException, such as a file still held open, is swallowed so cleanup never
                // fails the test; the folder is then left behind.
                Directory.Delete(Root, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>The app's file service (Registrator.Droid's FileService) over a plain folder.</summary>
    internal sealed class TestFileService : IFileService
    {
        /// <summary>
        /// Every file and directory name given to this service is resolved under this folder.
        /// </summary>
        private readonly string _folder;

        public TestFileService(string folder)
        {
            _folder = folder;
            // Creates the folder if missing, and is harmless when it already exists.
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// File.ReadAllText throws when the file is missing.
        /// </summary>
        public string Load(string fileName) => File.ReadAllText(Path.Combine(_folder, fileName));

        public void Save(string fileName, string content) => File.WriteAllText(Path.Combine(_folder, fileName), content);

        /// <summary>
        /// Unlike GetFiles, this throws when the subfolder does not exist.
        /// </summary>
        public IEnumerable<string> GetDirectories(string path) => Directory.GetDirectories(Path.Combine(_folder, path));

        public FileInfo[] GetFiles(string directoryName)
        {
            var folder = Path.Combine(_folder, directoryName);
            // A missing folder gives an empty array, not an exception.
            if (!Directory.Exists(folder))
            {
                return new FileInfo[0];
            }

            // Files come back oldest write first. Name has no extension and Extension keeps its
            // leading dot, so "a.json" gives "a" and ".json".
            return new DirectoryInfo(folder).GetFiles().OrderBy(f => f.LastWriteTime)
                .Select(f => new FileInfo { Name = Path.GetFileNameWithoutExtension(f.Name), Extension = f.Extension, FullPath = f.FullName })
                .ToArray();
        }

        public bool DeleteFile(string fileName, string directoryName)
        {
            var folder = Path.Combine(_folder, directoryName);
            if (!Directory.Exists(folder))
            {
                // False only when the folder is missing.
                return false;
            }

            // File.Delete does not throw for an absent file, so this returns true even when
            // nothing was deleted.
            File.Delete(Path.Combine(folder, fileName));
            return true;
        }
    }

    /// <summary>No USB serial adapter attached.</summary>
    internal sealed class NoSerialFacade : IUsbSerialFacade
    {
        /// <summary>
        /// No adapters are ever reported.
        /// </summary>
        public Task<IList<int>> GetConnectedDevices() => Task.FromResult<IList<int>>(new List<int>());

        /// <summary>
        /// Any attempt to open a serial port throws.
        /// </summary>
        public Task<IStreamResource> CreatePortStream(int id, int baudRate, SerialSetup serialSetup) => throw new InvalidOperationException("no serial port");
    }

    /// <summary>A USB facade with archiving on (IsSyncActive) and no stick.</summary>
    internal sealed class TestUsbFacade : IUsbFacade
    {
        /// <summary>
        /// Settable, and true by default.
        /// </summary>
        public bool IsSyncActive { get; set; } = true;
        public bool IsUsbAvailable => false;
        public string UsbPath => null;

#pragma warning disable CS0067
        /// <summary>
        /// Declared for the interface only; nothing here raises these events.
        /// </summary>
        public event EventHandler<Result<bool, SyncError>> OnSyncResult;
        public event EventHandler<Result<bool, SyncError>> OnSyncResultByTimer;
        public event EventHandler<UsbChangedEventArgs> Attached;
        public event EventHandler<UsbChangedEventArgs> Detached;
        public event EventHandler<UsbChangedEventArgs> Changed;
        public event EventHandler<AttachUsbError> AttachError;
#pragma warning restore CS0067

        /// <summary>
        /// An error result with code 1, meaning no stick is connected.
        /// </summary>
        public Result<UsbDevice> GetConnectedUsb() => new Result<UsbDevice>(1, "no usb");
        /// <summary>
        /// The SaveRemove overloads, sync calls and settings calls below all report success without
        /// doing anything.
        /// </summary>
        public Task<Result<bool>> SaveRemove(UsbDevice usb, bool forceSync) => Task.FromResult(new Result<bool>(true));
        public Task<Result<bool>> SaveRemove(string uuid, bool forceSync) => Task.FromResult(new Result<bool>(true));
        public Task<Result<bool>> SaveRemove(string uuid, DateTime beginTime, DateTime endTime) => Task.FromResult(new Result<bool>(true));
        /// <summary>
        /// Every data import fails with FileNoExistError, so history can only come from the
        /// internal database.
        /// </summary>
        public Task<Result<List<ChannelData>, DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date, int precision, int channelNumber, CancellationToken token)
            => Task.FromResult(new Result<List<ChannelData>, DALError>(DALError.FileNoExistError, "no usb"));
        public Task<Result<Dictionary<byte, HistoryData>, DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date, int precision, int[] channelNumbers, CancellationToken token)
            => Task.FromResult(new Result<Dictionary<byte, HistoryData>, DALError>(DALError.FileNoExistError, "no usb"));
        public Task<Result<Dictionary<byte, HistoryData>, DALError>> ImportDataFromFile(IProgress<int> progress, DateTime date, CancellationToken token)
            => Task.FromResult(new Result<Dictionary<byte, HistoryData>, DALError>(DALError.FileNoExistError, "no usb"));
        /// <summary>The events that a day's archive holds; with none set there is no stick.</summary>
        public Func<DateTime, IList<EventModel>> ArchivedEvents { get; set; }

        /// <summary>
        /// The callback receives date.Date, so a time of 09:00 is passed on as midnight of that
        /// day.
        /// </summary>
        public Task<Result<IList<EventModel>, DALError>> ImportEventsDataFromFile(IProgress<int> progress, DateTime date, CancellationToken token)
            => Task.FromResult(ArchivedEvents == null
                ? new Result<IList<EventModel>, DALError>(DALError.FileNoExistError, "no usb")
                : new Result<IList<EventModel>, DALError>(ArchivedEvents(date.Date)));
        /// <summary>
        /// Reports no archived days.
        /// </summary>
        public Result<IEnumerable<IDayInfo>, DALError> DataFromUsb() => new Result<IEnumerable<IDayInfo>, DALError>(DALError.FileNoExistError, "no usb");
        public void StartSync() { }
        public void StartTimer() { }
        public void StopTimer() { }
        public void StopSync() { }
        public void StartGroupChannel() { }
        public void StopGroupChannel() { }
        public void ChangeGroupChannel() { }
        /// <summary>
        /// Reports no channel groups.
        /// </summary>
        public int GetGroupChannelCount() => 0;
        public Task<Result<bool>> ReInit() => Task.FromResult(new Result<bool>(true));
        public Task<DALResult> WaitSync() => Task.FromResult(new DALResult(0));
        public Task<DALResult> ForceSync() => Task.FromResult(new DALResult(0));
        public DALResult RemoveInternalData() => new DALResult(0);
        public Task<DALResult> SetExportPath(string path) => Task.FromResult(new DALResult(0));
    }
}
