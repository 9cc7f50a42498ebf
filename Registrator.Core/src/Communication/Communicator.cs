/*
 * Polls Modbus devices over TCP and a USB serial port on a background loop and turns each register
 * reading into channel values and flags. Each cycle then checks alarms, warnings and communication
 * errors, stores records, computes relay outputs and writes them back to the devices before
 * raising ReadResultEvent. A Start overload groups the channels by interface and starts the loop,
 * which calls UpdateCycle and then waits out the rest of the request period. The loop and its
 * callers share channelsByInterface, relays, DataChanged and LastUpdate, and Stop cancels the
 * shared token and waits for the loop to end.
 */
using Jalmenex.Base;
using Jalmenex.Base.Extensions;
using Registrator.Core.Common;
using Registrator.Core.EventLog;
using Registrator.Core.Models;
using Registrator.Core.Models.LowLevelModels;
using Registrator.Core.Models.Managment;
using Registrator.Core.Settings;
using Registrator.Core.Triggers;
using Registrator.Core.Usb;
using Registrator.DAL.Db;
using Registrator.DAL.Db.Manager;
using Registrator.DAL.Db.Models;
using Sockets.Plugin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Modbus.Device;
using Modbus.IO;

namespace Registrator.Core.Communication
{
    public class Communicator
    {
        private readonly IDeviceDbManager _deviceDbManager;
        private readonly IChannelDbManager _channelDbManager;
        private readonly IDataDbManager _dataDbManager;
        private readonly IRelayDataSaver _relayDataSaver;
        private readonly IUsbSerialFacade _serialFacade;
        /// <summary>
        /// Replaced by each Start. The loop checks its token before every cycle, and UpdateCycle
        /// checks it to skip the relay error check, the relay database write and the event.
        /// </summary>
        private CancellationTokenSource _tokenSource;
        /// <summary>
        /// Holds the TaskCompletionSource task returned by CreateReadLoopTask, which completes only
        /// when the while loop exits, not the raw loop task.
        /// </summary>
        private Task _readLoopTask;
        private IMainEventLog _mainEventLog;
        private readonly ITriggerFactory _triggerFactory;
        private readonly IAlarmManagerControl _alarmManager;
        private readonly IUsbFacade _usbFacade;
        /// <summary>
        /// Set only by the Start overload that takes a ManagmentFacade. UpdateCycle passes it to
        /// RefreshData whenever DataChanged is true.
        /// </summary>
        private ManagmentFacade _managment;
        /// <summary>
        /// The current channels grouped by port. It is written inside the loop task and again on
        /// refresh, and InvokeAll reads it, so it stays null until the loop has begun.
        /// </summary>
        private Dictionary<InterfacePort, IEnumerable<Channel>> channelsByInterface;
        private IEnumerable<RelayCommunicationModel> relays;

        /// <summary>
        /// Raised from a thread-pool task after relay states and alarm flags are filled in, so
        /// handlers never run on the loop's own thread.
        /// </summary>
        public event EventHandler<IEnumerable<Channel>> ReadResultEvent;

        /// <summary>
        /// Timed around each update cycle so that the following delay can be shortened by the time
        /// the cycle took.
        /// </summary>
        System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Stamped after every cycle, including one that timed out or threw, just before the wait
        /// for the next period.
        /// </summary>
        public DateTime LastUpdate = DateTime.Now;

        public Communicator(
            IDeviceDbManager deviceDbManager,
            IChannelDbManager channelDbManager,
            IDataDbManager dataDbManager,
            IRelayDataSaver relayDataSaver,
            IUsbSerialFacade serialFacade,
            IMainEventLog mainEventLog,
            ITriggerFactory triggerFactory,
            IAlarmManagerControl alarmManager,
            IUsbFacade usbFacade)
        {
            _deviceDbManager = deviceDbManager;
            _channelDbManager = channelDbManager;
            _dataDbManager = dataDbManager;
            _relayDataSaver = relayDataSaver;
            _serialFacade = serialFacade;
            _mainEventLog = mainEventLog;
            _triggerFactory = triggerFactory;
            _alarmManager = alarmManager;
            _usbFacade = usbFacade;

            // Runs synchronously in the constructor, so building the communicator already opens
            // the data and channel databases and writes one start-up row per unmarked channel.
            WriteRegistrator_turnedOnError();
        }

        /// <summary>
        /// Raises and clears alarms, and logs a warning when it is reached, only when a channel's
        /// state flips. Each trigger's Set returns true on a change, so a value that stays over a
        /// limit is logged once.
        /// </summary>
        public void CheckAlarmsAndWarning(IEnumerable<Channel> channels)
        {
            // Keys for all four limit kinds of every channel are collected so a single factory
            // call returns every trigger. The First lookups below throw if a key is missing, and
            // the catch then skips that channel.
            var keys = new List<TriggerKeyWrapper>();
            keys.AddRange(channels.Select(x => TriggerKeyWrapper.AlarmMax(x.Number)));
            keys.AddRange(channels.Select(x => TriggerKeyWrapper.AlarmMin(x.Number)));
            keys.AddRange(channels.Select(x => TriggerKeyWrapper.WarningMax(x.Number)));
            keys.AddRange(channels.Select(x => TriggerKeyWrapper.WarningMin(x.Number)));

            var triggers = _triggerFactory.Get(keys.ToArray());

            foreach (var channel in channels)
            {
                // Flags are cleared first so that a channel skipped below (no data, sentinel
                // value, unreadable text) ends with all four flags false. Its triggers are not
                // touched, so they keep their last state.
                channel.IsAlarmMax = false;
                channel.IsAlarmMin = false;
                channel.IsWarningMax = false;
                channel.IsWarningMin = false;
            }

            // One timestamp is shared by every log entry and alarm raised in this call.
            var now = DateTime.Now;

            foreach (var channel in channels)
            {
                try
                {
                    if (!channel.ExistData)
                        continue;

                    // The parse result is used only for the sentinel check, and a failed parse
                    // leaves 0 so the channel is not skipped. For example "-1E+11" on a Float32
                    // register gives -1e11, which is below -1e10, so the channel is skipped.
                    double.TryParse(channel.Value.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var parsed);
                    if (channel.Register.DataType == Common.DataType.Float32 && parsed < -1.0E+10)
                        continue;

                    // The value is read again with the invariant culture, a comma taken as the
                    // decimal point. An unreadable value throws, and the catch then skips only this channel.
                    var value = double.Parse(channel.Value.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture);

                    var alarmMaxKey = TriggerKeyWrapper.AlarmMax(channel.Number);
                    var alarmMaxTrigger = triggers.First(x => x.Key == alarmMaxKey.Key);
                    // The limit is compared only when enabled, with a 1e-7 tolerance passed to
                    // DoubleExtension. A disabled limit yields false, so an alarm that was up gets
                    // unregistered on this pass.
                    channel.IsAlarmMax = channel.Settings.AlarmMaxEnable && DoubleExtension.IsMoreOrEqual(value, channel.Settings.AlarmMaxValue, 1e-7);
                    // Convert.ToInt32 maps the flag to 1 or 0, so the trigger only sees raised or
                    // not raised.
                    if (alarmMaxTrigger.Set(Convert.ToInt32(channel.IsAlarmMax)))
                    {
                        if (channel.IsAlarmMax)
                        {
                            // LogAlarm returns the text, category and type that the alarm manager
                            // stores under this key. UnregisterAlarm later removes it by the same
                            // key.
                            var (message, category, type) = _mainEventLog.LogAlarm(now, (byte)channel.Number, channel.Name, AlarmWarningType.Max, channel.Value, channel.Settings.AlarmMaxValue.ToString());
                            _alarmManager.RegisterAlarm(alarmMaxKey, now, message, (byte)channel.Number, category, type);
                        }
                        else
                        {
                            _alarmManager.UnregisterAlarm(alarmMaxKey);
                        }
                    }

                    var alarmMinKey = TriggerKeyWrapper.AlarmMin(channel.Number);
                    var alarmMinTrigger = triggers.First(x => x.Key == alarmMinKey.Key);
                    channel.IsAlarmMin = channel.Settings.AlarmMinEnable && DoubleExtension.IsLessOrEqual(value, channel.Settings.AlarmMinValue, 1e-7);
                    if (alarmMinTrigger.Set(Convert.ToInt32(channel.IsAlarmMin)))
                    {
                        if (channel.IsAlarmMin)
                        {
                            var (message, category, type) = _mainEventLog.LogAlarm(now, (byte)channel.Number, channel.Name, AlarmWarningType.Min, channel.Value, channel.Settings.AlarmMinValue.ToString());
                            _alarmManager.RegisterAlarm(alarmMinKey, now, message, (byte)channel.Number, category, type);
                        }
                        else
                        {
                            _alarmManager.UnregisterAlarm(alarmMinKey);
                        }
                    }

                    // Warnings only go to the event log on the rising edge. They are never
                    // registered with the alarm manager, and nothing is logged when they clear.
                    channel.IsWarningMax = channel.Settings.WarningMaxEnable && DoubleExtension.IsMoreOrEqual(value, channel.Settings.WarningMaxValue, 1e-7);
                    if (triggers.First(x => x.Key == TriggerKeyWrapper.WarningMax(channel.Number).Key).Set(Convert.ToInt32(channel.IsWarningMax)) && channel.IsWarningMax)
                    {
                        _mainEventLog.LogWarning(now, (byte)channel.Number, channel.Name, AlarmWarningType.Max, channel.Value, channel.Settings.WarningMaxValue.ToString());
                    }

                    channel.IsWarningMin = channel.Settings.WarningMinEnable && DoubleExtension.IsLessOrEqual(value, channel.Settings.WarningMinValue, 1e-7);
                    if (triggers.First(x => x.Key == TriggerKeyWrapper.WarningMin(channel.Number).Key).Set(Convert.ToInt32(channel.IsWarningMin)) && channel.IsWarningMin)
                    {
                        _mainEventLog.LogWarning(now, (byte)channel.Number, channel.Name, AlarmWarningType.Min, channel.Value, channel.Settings.WarningMinValue.ToString());
                    }
                }
                catch (Exception exp)
                {
                    // An exception for one channel is reported to App Center and the loop moves on
                    // to the next channel, so the other channels are still checked.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exp);
                }
            }
        }

        /// <summary>
        /// Raises a communication alarm when a channel's error code changes to a non-zero value and
        /// clears it when the code changes to zero. It also unregisters the alarm on every call
        /// where the code is zero, even if the trigger did not change.
        /// </summary>
        public void CheckErrors(IEnumerable<Channel> channels)
        {
            var triggers = _triggerFactory.Get(channels.Select(x => TriggerKeyWrapper.Communication(x.Number)).ToArray());

            foreach (var channel in channels)
            {
                var key = TriggerKeyWrapper.Communication(channel.Number);
                var trigger = triggers.First(x => x.Key == key.Key);

                // These two no-data codes reset the trigger to 0 without logging or touching the
                // alarm manager. The next real error therefore counts as a change and gets logged.
                if (channel.ErrorCode == CommunicationErrors.ChannelAdded_NoData || channel.ErrorCode == CommunicationErrors.ChannelRemoved_NoData)
                {
                    trigger.Reset(0);
                }
                else if (trigger.Set(channel.ErrorCode.ToInt()))
                {
                    if (channel.ErrorCode.ToInt() != 0)
                    {
                        var now = DateTime.Now;
                        // The log entry carries the register address and the error code, and the
                        // returned message is what the alarm manager keeps.
                        var (message, category, type) = _mainEventLog.LogCommunicationError(now, (byte)channel.Number, channel.Name, channel.Register.Address, channel.ErrorCode);
                        _alarmManager.RegisterAlarm(key, now, message, (byte)channel.Number, category, type);
                    }
                    else
                    {
                        _alarmManager.UnregisterAlarm(key);
                    }
                }
                else if (channel.ErrorCode.ToInt() == 0)
                {
                    _alarmManager.UnregisterAlarm(key);
                }
            }
        }

        /// <summary>
        /// Does the same edge handling for relay write errors. Each relay is keyed by its channel
        /// number plus relay number, and the integer error code is cast to CommunicationErrors for
        /// the log.
        /// </summary>
        public void CheckErrors(IEnumerable<RelayCommunicationModel> relays)
        {
            var triggers = _triggerFactory.Get(relays.Select(r => TriggerKeyWrapper.RelayCommunication(r.ChannelNumber, r.Number)).ToArray());

            foreach (var rel in relays)
            {
                var relayKey = TriggerKeyWrapper.RelayCommunication(rel.ChannelNumber, rel.Number);

                if (triggers.First(x => x.Key == relayKey.Key).Set(rel.ErrorCode))
                {
                    if (rel.ErrorCode != 0)
                    {
                        var now = DateTime.Now;
                        var (message, category, type) = _mainEventLog.LogWriteError(now, rel.ChannelNumber, rel.Register.Address, rel.ChannelName, (byte)rel.Number, (CommunicationErrors)rel.ErrorCode);
                        _alarmManager.RegisterAlarm(relayKey, now, message, rel.ChannelNumber, category, type);
                    }
                    else
                    {
                        _alarmManager.UnregisterAlarm(relayKey);
                    }
                }
                else if (rel.ErrorCode == 0)
                {
                    _alarmManager.UnregisterAlarm(relayKey);
                }
            }
        }

        /// <summary>
        /// Uses the given channels and relays as they are and leaves _managment as it was. A later
        /// DataChanged refresh in UpdateCycle reads that field.
        /// </summary>
        public void Start(
            IEnumerable<Channel> channelsToRead,
            IEnumerable<RelayCommunicationModel> relays,
            ISettingsFacade settings)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Updater.Start");
            _tokenSource = new CancellationTokenSource();
            // SeparateChannelsByInterface returns lists of ICommunicationModel. The lazy Cast
            // turns them back into Channel sequences, and it succeeds because the inputs are
            // Channels.
            var parameterDict = SeparateChannelsByInterface(channelsToRead).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Cast<Channel>());
            _readLoopTask = CreateReadLoopTask(parameterDict, relays, settings);
        }

        public void Start(
            ISettingsFacade settings,
            ManagmentFacade managment)
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Updater.Start");
            // Kept so that UpdateCycle can reload channels and relays from the same source when
            // DataChanged is set.
            _managment = managment;
            _tokenSource = new CancellationTokenSource();

            var (parameterDict, relays) = RefreshData(managment);
            _readLoopTask = CreateReadLoopTask(parameterDict, relays, settings);
        }

        /// <summary>
        /// Loads channels from the management facade and builds the relay models for them. It
        /// returns both grouped the same way Start expects.
        /// </summary>
        private (Dictionary<InterfacePort, IEnumerable<Channel>> channelsByIntarface, IEnumerable<RelayCommunicationModel> relays)
            RefreshData(ManagmentFacade managment)
        {
            var channelsResult = managment.GetChannels();
            // An error is only reported to App Center. Execution continues with
            // channelsResult.Data and nothing signals the failure to the caller.
            if (channelsResult.IsError)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception($"code: {channelsResult.ErrorCode}, message: {channelsResult.Message}"));
                Microsoft.AppCenter.Analytics.Analytics.TrackEvent($"code: {channelsResult.ErrorCode}, message: {channelsResult.Message}");
            }
            var channelsToRead = channelsResult.Data;
            var relays = managment.GetRelayCommunicationModels(channelsToRead);
            return
                (
                    SeparateChannelsByInterface(channelsToRead).ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Cast<Channel>()),
                    relays
                );
        }

        /// <summary>
        /// Cancels the loop and waits for it on a thread-pool thread so the caller's thread is not
        /// blocked. Cancellation is only seen at the top of the loop, so the wait can include the
        /// current cycle and its delay.
        /// </summary>
        public async Task Stop()
        {
            Microsoft.AppCenter.Analytics.Analytics.TrackEvent("Updater.Stop");

            // The null-conditional lets Stop run before any Start, in which case it only records
            // the analytics event.
            _tokenSource?.Cancel();

            if (_readLoopTask != null)
                await Task.Run(() => {
                    try
                    {
                        // Wait returns false after five minutes instead of throwing, and Stop then
                        // completes while the loop may still be running. Exceptions raised by Wait
                        // are only tracked.
                        _readLoopTask.Wait(TimeSpan.FromMinutes(5));
                    }
                    catch (Exception exp)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(exp);
                    }
                });
        }

        /// <summary>
        /// Holds one alarm action. Register fills every field and sets NeedRegister, while
        /// Unregister sets only the key and leaves NeedRegister false. The constructors are
        /// private, so the two static methods are the only way to create one.
        /// </summary>
        class AlarmCache
        {
            TriggerKeyWrapper Key { get; }
            DateTime Dt { get; }
            string Message { get; }
            byte ChannelNumber { get; }
            EventCategory Category { get; }
            EventType Type { get; }

            public bool NeedRegister { get; set; }

            AlarmCache(TriggerKeyWrapper key, DateTime dt, string message, byte channelNumber, EventCategory category, EventType type)
            {
                Key = key;
                Dt = dt;
                Message = message;
                ChannelNumber = channelNumber;
                Category = category;
                Type = type;
                NeedRegister = true;
            }

            AlarmCache(TriggerKeyWrapper key)
            {
                Key = key;
            }

            public static AlarmCache Register(TriggerKeyWrapper key, DateTime dt, string message, byte channelNumber, EventCategory category, EventType type) => new AlarmCache(key, dt, message, channelNumber, category, type);
            public static AlarmCache Unregister(TriggerKeyWrapper key) => new AlarmCache(key);
        }


        /// <summary>
        /// Starts the polling loop and returns a task that completes when the loop ends. The Task
        /// constructor receives the async lambda as a plain Action, so that Task finishes at the
        /// lambda's first await and cannot mark the end of the loop. The TaskCompletionSource does
        /// this instead, set to true once the while loop exits.
        /// </summary>
        private Task CreateReadLoopTask(
            Dictionary<InterfacePort, IEnumerable<Channel>> channelsByInterface,
            IEnumerable<RelayCommunicationModel> relays,
            ISettingsFacade settings)
        {
            var cts = new TaskCompletionSource<bool>();

            var result = new Task(async () =>
            {
                // Assigned inside the loop task so that UpdateCycle and InvokeAll see the grouping
                // this Start built.
                this.channelsByInterface = channelsByInterface;
                this.relays = relays;

                while (!_tokenSource.Token.IsCancellationRequested)
                {
                    {
                        // Cancel cycled in 5 minutes
                        var timeout = TimeSpan.FromMinutes(5);
                        var opCancelToken = new CancellationTokenSource(timeout);

                        try
                        {
                            stopWatch.Restart();

                            // Each cycle runs on its own long-running task so that the loop can
                            // stop waiting for it after the timeout.
                            var updateTask = new Task(() => UpdateCycle(opCancelToken.Token), TaskCreationOptions.LongRunning);
                            updateTask.Start();

                            // If the five-minute delay wins, the exception below is tracked and
                            // the loop goes on, while the unfinished update task is left running.
                            // An exception inside UpdateCycle only faults updateTask; WhenAny
                            // returns that task normally, so such exceptions are not rethrown or
                            // tracked here.
                            if (await Task.WhenAny(updateTask, Task.Delay(timeout)) != updateTask)
                                throw new Exception("update task cancelled");
                        }
                        catch (Exception exp)
                        {
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(exp);
                        }
                    }

                    stopWatch.Stop();

                    // The wait is the request period minus the cycle time. For example, with
                    // RequestPeriod 10 s a 3.2 s cycle gives a 6.8 s delay, while a 12 s cycle
                    // gives the full 10 s rather than zero.
                    var requestPeriod = TimeSpan.FromSeconds(settings.RequestPeriod);
                    var timespan = new TimeSpan(requestPeriod.Ticks);

                    if (stopWatch.Elapsed > requestPeriod)
                    {
                        timespan = new TimeSpan(timespan.Ticks);
                    }
                    else
                    {
                        timespan = requestPeriod - stopWatch.Elapsed;
                    }

                    LastUpdate = DateTime.Now;
                    // The delay does not take the cancellation token, so Stop takes effect only
                    // after it ends.
                    await Task.Delay(timespan);
                }
                cts.SetResult(true);
            }, TaskCreationOptions.LongRunning);

            result.Start();
            return cts.Task;
        }

        /// <summary>
        /// Set by callers to make the next UpdateCycle reload channels and relays through
        /// RefreshData. When it is set during a cycle, that cycle stops after WriteData.
        /// </summary>
        public bool DataChanged { get; set; } = false;

        /// <summary>
        /// Runs one full poll: read registers, derive channel values, check alarms and errors,
        /// prune and store data, compute relay outputs, write relays, then report. Each step
        /// depends on the fields set by the one before it.
        /// </summary>
        private void UpdateCycle(CancellationToken token)
        {
            if (DataChanged)
            {
                var refreshResult = RefreshData(_managment);
                channelsByInterface = refreshResult.channelsByIntarface;
                relays = refreshResult.relays;
                DataChanged = false;
            }

            // With no channel on a known port, the cycle returns early, so no relay writes or
            // events happen.
            if (!channelsByInterface.Any())
                return;

            ReadData(channelsByInterface.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Cast<ICommunicationModel>()));

            // A lazy query over the same Channel objects, so each step below sees the changes made
            // by the steps before it.
            var channels = channelsByInterface.SelectMany(x => x.Value).Cast<Channel>();

            // PrepareData must come first because it copies register results into Value, DValue
            // and ErrorCode, which the checks read.
            PrepareData(channels);
            CheckAlarmsAndWarning(channels);
            // Runs before CheckErrors so that a sentinel reading turns into the sensor-error code
            // and raises a communication alarm in the same cycle.
            CheckSensorError(channels);
            CheckErrors(channels);

            // Rows older than seven days are pruned on every cycle, whether or not anything is
            // stored this time.
            RemoveOldAllChannels();
            RemoveOldAllDevices();


            TestChannelsValues(channels);

            // Channel data is stored only while the USB facade reports sync as active.
            if (_usbFacade.IsSyncActive)
            {
                WriteToDb(channels);
            }

            // Relay outputs come from the DValue that PrepareData just set. Relays whose channel
            // register failed are marked as not to be written.
            SetValueToWriteToRelay(channels, this.relays);

            WriteData(relays);

            // Stops after the relay write when Stop was requested or fresh data is pending,
            // skipping relay alarms, the relay database write and the event for this cycle.
            if (_tokenSource.Token.IsCancellationRequested || DataChanged)
                return;

            CheckErrors(relays);
            WriteToDbRelay(relays);
            InvokeReadEvent(channels, relays);
        }

        /// <summary>
        /// Writes Ethernet relays first, then USBCOM1 relays, and other ports are ignored. A single
        /// try covers both, so an exception during the TCP writes also skips the serial writes.
        /// </summary>
        private void WriteData(IEnumerable<RelayCommunicationModel> relays)
        {
            try
            {
                var relayByInterface = relays.GroupBy(x => x.DeviceConfig.InterfacePort);

                if (relayByInterface.Any(x => x.Key == InterfacePort.Ethernet))
                {
                    WriteTCP(relayByInterface.FirstOrDefault(x => x.Key == InterfacePort.Ethernet));
                }
                if (relayByInterface.Any(x => x.Key == InterfacePort.USBCOM1))
                {
                    WriteSerial(relayByInterface.FirstOrDefault(x => x.Key == InterfacePort.USBCOM1));
                }
            }
            catch (Exception exp)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exp);
            }
        }

        /// <summary>
        /// All relays of one device that share a register address are combined into one write. Each
        /// relay sets its own bit and the packed bits become the register values.
        /// </summary>
        private void WriteTCP(IEnumerable<RelayCommunicationModel> relays)
        {
            // Сгруппируем по устройствам
            var relayByDevices = relays.GroupBy(x => x.DeviceId).ToDictionary(g => g.Key, g => g.ToList());

            foreach (var kvpDevicePair in relayByDevices)
            {
                // Сгруппируем по адресу регистра в пределах устройства
                var relayByRegister = kvpDevicePair.Value.GroupBy(x => x.Register.Address).ToDictionary(g => g.Key, g => g.ToList());
                foreach (var kvpRegisterpair in relayByRegister)
                {
                    var relayList = kvpRegisterpair.Value;
                    var relay = relayList.First();
                    // The bit count is the register's byte count times 16. With a byte count of 2
                    // the array has 32 bits and testWriteValue gets 4 bytes.
                    var bitsCount = ModbusParameter.GetByteCounts(relay.Register.DataType) * 16;
                    System.Collections.BitArray bitArray = new System.Collections.BitArray(bitsCount);

                    foreach (var rel in relayList)
                    {
                        // A bit number at or past bitsCount makes BitArray.Set throw, which ends
                        // all writes of this call through the catch in WriteData.
                        bitArray.Set(rel.Register.BitmaskNumber, rel.ValueToWrite);
                    }

                    byte[] testWriteValue = new byte[bitArray.Length / 8];
                    // BitArray.CopyTo packs bit 0 into the lowest bit of the first byte. Relays on
                    // bits 0 and 3 set to true give a first byte of 0x09.
                    bitArray.CopyTo(testWriteValue, 0);

                    foreach (var rel in relayList)
                    {
                        // Every relay of the group gets Values from the same bytes, converted with
                        // its own byte and register order.
                        rel.Register.Values = ModbusDataConverter.ToUInt16Array(
                            testWriteValue,
                            rel.Register.BytesOrder,
                            rel.Register.RegistersOrder);
                    }


                    var provider = new ModbusProvider();

                    var device = relay.DeviceConfig;
                    // Blocks on the connect. A new connection is opened for each register group
                    // and closed after its write.
                    var tcpClientResult = CreateTcpClient(device.TcpAddress, (int)device.TcpPort, TimeSpan.FromMilliseconds(device.ReadTimeout)).Result;
                    if (tcpClientResult.IsError)
                    {
                        // Every relay of the group records error code 255, the same code
                        // CreateTcpClient puts in its failed result, and the loop moves to the
                        // next register.
                        foreach (var rel in relayList)
                            rel.PutWriteResult(DateTime.Now, 255);
                        continue;
                    }

                    foreach (var rel in relayList)
                        rel.ClearErrorState();

                    using (var client = new TcpSocketClientWrapper(tcpClientResult.Data))
                    using (var master = ModbusIpMaster.CreateIp(client))
                    {
                        // The write uses the first relay's register and values, which stand for
                        // the whole group because they share an address.
                        var result = provider.WriteData(master, (byte)relay.DeviceConfig.Address, relay.Register, relay.Register.Values);
                        if (result.IsError)
                        {
                            foreach (var rel in relayList)
                                rel.PutWriteResult(DateTime.Now, result.ErrorCode);
                            continue;
                        }

                        foreach (var rel in relayList)
                            rel.PutWriteResult(DateTime.Now, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same grouping and bit packing as WriteTCP, but writes through the first
        /// connected USB serial device. A new port stream is opened for every register group.
        /// </summary>
        private void WriteSerial(IEnumerable<RelayCommunicationModel> relays)
        {
            // Сгруппируем по устройствам
            var relayByDevices = relays.GroupBy(x => x.DeviceId).ToDictionary(g => g.Key, g => g.ToList());

            foreach (var kvpDevicePair in relayByDevices)
            {
                // Сгруппируем по адресу регистра в пределах устройства
                var relayByRegister = kvpDevicePair.Value.GroupBy(x => x.Register.Address).ToDictionary(g => g.Key, g => g.ToList());
                foreach (var kvpRegisterpair in relayByRegister)
                {
                    var relayList = kvpRegisterpair.Value;
                    var relay = relayList.First();
                    var device = relay.DeviceConfig;

                    var bitsCount = ModbusParameter.GetByteCounts(relay.Register.DataType) * 16;
                    System.Collections.BitArray bitArray = new System.Collections.BitArray(bitsCount);

                    foreach (var rel in relayList)
                    {
                        bitArray.Set(rel.Register.BitmaskNumber, rel.ValueToWrite);
                    }

                    byte[] testWriteValue = new byte[bitArray.Length / 8];
                    bitArray.CopyTo(testWriteValue, 0);

                    foreach (var rel in relayList)
                    {
                        rel.Register.Values = ModbusDataConverter.ToUInt16Array(
                            testWriteValue,
                            rel.Register.BytesOrder,
                            rel.Register.RegistersOrder);
                    }

                    var provider = new ModbusProvider();

                    var devices = _serialFacade.GetConnectedDevices().Result;
                    if (!devices.Any())
                    {
                        // Without a connected serial device, every relay of the group records code
                        // 254 and the next register group is tried.
                        foreach (var rel in relayList)
                            rel.PutWriteResult(DateTime.Now, 254);
                        continue;
                    }

                    var deviceId = devices.FirstOrDefault();
                    IStreamResource stream = null;
                    try
                    {
                        stream = _serialFacade.CreatePortStream(deviceId, (int)device.SerialSpeed, device.SerialSetup).Result;
                    }
                    catch (Exception e)
                    {
                        stream?.Dispose();
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                        foreach (var rel in relayList)
                            rel.PutWriteResult(DateTime.Now, 254);
                        continue;
                    }

                    using (stream)
                    using (var master = ModbusSerialMaster.CreateRtu(stream))
                    {
                        // Timeouts come from the device settings as they are, without the 3000 ms
                        // fallback that ReadData applies.
                        stream.ReadTimeout = (int)device.ReadTimeout;
                        stream.WriteTimeout = (int)device.WriteTimeout;

                        // WriteBit receives the packed values and also the first relay's
                        // ValueToWrite.
                        var result = provider.WriteBit(master, (byte)relay.DeviceConfig.Address, relay.Register, relay.Register.Values, relay.ValueToWrite);
                        if (result.IsError)
                        {
                            foreach (var rel in relayList)
                                rel.PutWriteResult(DateTime.Now, result.ErrorCode);
                            continue;
                        }

                        foreach (var rel in relayList)
                            rel.PutWriteResult(DateTime.Now, 0);
                    }
                }
            }
        }
        /// <summary>
        /// Stores one row per relay on every cycle it reaches, with the value last set for writing
        /// and the latest error code.
        /// </summary>
        private void WriteToDbRelay(IEnumerable<Relay> relays)
        {
            foreach (var rel in relays)
            {
                _relayDataSaver.AddDataToDb(rel.Id, rel.ValueToWrite, rel.ErrorCode);
            }
        }

        /// <summary>
        /// Evaluates each relay's expression against its channel's DValue and fills the channel's
        /// relay states in the order the relays are listed.
        /// </summary>
        private void SetValueToWriteToRelay(IEnumerable<Channel> channels, IEnumerable<Relay> relays)
        {
            foreach (var channel in channels)
            {
                var extractedRelays = relays.Where(x => x.ChannelId == channel.Id);

                List<RelayState> states = new List<RelayState>();

                foreach (var rel in extractedRelays)
                {
                    // Resolves a range source to the channel's current limit. StaticValue uses the
                    // expression's own number, and any other source gives -1.
                    double getRangeValue(RangeSource source, double rangeValue)
                    {
                        switch (source)
                        {
                            case RangeSource.AlarmMax:
                                return channel.Settings.AlarmMaxValue;
                            case RangeSource.AlarmMin:
                                return channel.Settings.AlarmMinValue;
                            case RangeSource.WarningMax:
                                return channel.Settings.WarningMaxValue;
                            case RangeSource.WarningMin:
                                return channel.Settings.WarningMinValue;
                            case RangeSource.StaticValue:
                                return rangeValue;
                            default:
                                return -1;
                        }
                    }

                    // The expression is evaluated even when the register failed, and the result is
                    // then discarded.
                    var result = rel.Expression.Calculate(channel.DValue, getRangeValue);


                    if (channel.Register.IsError)
                    {
                        // A register error puts the register's error code on the relay instead of
                        // a value to write.
                        rel.NoNeedToWrite(channel.Register.ErrorCode.ToInt());
                        states.Add(RelayState.Error);
                    }
                    else
                    {
                        states.Add(result ? RelayState.On : RelayState.Off);
                        rel.PutValueToWrite(result);
                    }
                }

                // This state array is replaced later in InvokeReadEvent by one sorted by relay
                // number and built from the write results.
                channel.RelaysState = states.ToArray();
            }
        }

        /// <summary>
        /// Opens the channel database if it is closed and gives up silently when that fails. The
        /// cutoff is seven days before now, in ticks.
        /// </summary>
        private void RemoveOldAllChannels()
        {
            if (_channelDbManager.IsClosed())
            {
                var openResult = _channelDbManager.Open();
                if (openResult.IsError)
                    return;
            }

            _channelDbManager.RemoveOldAll((DateTime.Now - TimeSpan.FromDays(7)).Ticks);
        }

        private void RemoveOldAllDevices()
        {
            if (_deviceDbManager.IsClosed())
            {
                var openResult = _deviceDbManager.Open();
                if (openResult.IsError)
                    return;
            }

            _deviceDbManager.RemoveOldAll((DateTime.Now - TimeSpan.FromDays(7)).Ticks);
        }

        /// <summary>
        /// Stores one data row per channel whose unmarked info has IsRecord set, matched by channel
        /// number. The rows are created even when the list is empty, and any exception is only
        /// tracked.
        /// </summary>
        private void WriteToDb(IEnumerable<Channel> channels)
        {
            try
            {
                if (_dataDbManager.IsClosed())
                {
                    var openResult = _dataDbManager.Open();
                    if (openResult.IsError)
                        return;
                }

                if (_channelDbManager.IsClosed())
                {
                    var openResult = _channelDbManager.Open();
                    if (openResult.IsError)
                        return;
                }

                // Only infos that are not marked are fetched, so channels whose info is marked are
                // never stored.
                var infosResult = _channelDbManager.GetAllByMarked(false);
                if (infosResult.IsError)
                {
                    return;
                }

                var infos = infosResult.Data;
                var list = new List<Registrator.DAL.Db.Models.ChannelData>();

                foreach (var channel in channels)
                {
                    //Если канал отмечен записать в базу
                    if (infos.Any(it => it.Number == channel.Number && it.IsRecord))
                    {
                        list.Add(new Registrator.DAL.Db.Models.ChannelData((byte)channel.Number, channel.UpdateTime.Ticks, channel.DValue, channel.ErrorCode.ToInt()));
                    }
                }

                _dataDbManager.Create(list);
            }
            catch (Exception exp)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(exp);
            }
        }

        /// <summary>
        /// Reports the current channel and relay data again without reading the devices. Before the
        /// loop has assigned channelsByInterface, it does nothing.
        /// </summary>
        public void InvokeAll()
        {
            if (channelsByInterface != null)
            {
                try
                {
                    var channels = channelsByInterface.SelectMany(x => x.Value).Cast<Channel>();
                    TestChannelsValues(channels);

                    InvokeReadEvent(channels, relays);
                }
                catch (Exception exp)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(exp);
                }
            }
        }

        void TestChannelsValues(IEnumerable<Channel> channels)
        {
        }

        /// <summary>
        /// Runs on a thread-pool task that is not awaited, so the next cycle can change the
        /// channels while handlers are still running.
        /// </summary>
        private void InvokeReadEvent(IEnumerable<Channel> channels, IEnumerable<RelayCommunicationModel> relays)
        {
            Task.Run(() =>
            {
                foreach (var channel in channels)
                {
                    var rel = relays.Where(x => x.ChannelId == channel.Id).OrderBy(x => x.Number);

                    // A relay shows Error for any non-zero error code and otherwise On or Off from
                    // its value to write. The states are sorted by relay number.
                    channel.RelaysState = rel
                            .Select(r => r.ErrorCode != 0 ? RelayState.Error : (r.ValueToWrite ? RelayState.On : RelayState.Off))
                            .ToArray();
                }

                CheckNotReadedAlarms(channels, relays);

                ReadResultEvent?.Invoke(this, channels);
            });
        }

        /// <summary>
        /// Sets HasAlarms when a communication, max or min alarm is active. HasUnreadedAlarms is
        /// false only when every alarm looked up is read, relay alarms included.
        /// </summary>
        internal void CheckNotReadedAlarms(IEnumerable<Channel> channels, IEnumerable<Relay> relays)
        {
            foreach (var channel in channels)
            {
                var hasAlarms = false;

                var commAlarmData = _alarmManager.GetAlarmInfo(TriggerKeyWrapper.Communication(channel.Number));
                var alarmMax = _alarmManager.GetAlarmInfo(TriggerKeyWrapper.AlarmMax(channel.Number));
                var alarmMin = _alarmManager.GetAlarmInfo(TriggerKeyWrapper.AlarmMin(channel.Number));

                var rels = relays.Where(x => x.ChannelId == channel.Id);

                // Warning triggers are not included, so a channel with only warnings has HasAlarms
                // false.
                hasAlarms = commAlarmData.hasAlarm || alarmMax.hasAlarm || alarmMin.hasAlarm;

                // This variable is true while every alarm looked up is read. It is negated when
                // stored in HasUnreadedAlarms.
                var channelNotReadedAlarms = commAlarmData.isReaded
                    && alarmMax.isReaded
                    && alarmMin.isReaded;

                foreach (var rel in rels)
                {
                    var relayarmData = _alarmManager.GetAlarmInfo(
                        TriggerKeyWrapper.RelayCommunication(channel.Number, rel.Number));

                    channelNotReadedAlarms &= relayarmData.isReaded;
                }

                channel.HasAlarms = hasAlarms;
                channel.HasUnreadedAlarms = !channelNotReadedAlarms;
            }
        }

        /// <summary>
        /// Groups items by their device's port, keeping input order within each list. Items with no
        /// device config or no device Id are left out. For example, two Ethernet channels and one
        /// USBCOM1 channel give two keys holding two lists and one list.
        /// </summary>
        public Dictionary<InterfacePort, List<ICommunicationModel>> SeparateChannelsByInterface(IEnumerable<ICommunicationModel> channels)
        {
            try
            {
                Dictionary<InterfacePort, List<ICommunicationModel>> deviceListByType = new Dictionary<InterfacePort, List<ICommunicationModel>>();
                foreach (var channel in channels)
                {
                    var channelDevice = channel.DeviceConfig;
                    var deviceId = channelDevice?.Id;

                    if (deviceId != null)
                    {
                        if (deviceListByType.ContainsKey(channelDevice.InterfacePort))
                            deviceListByType[channelDevice.InterfacePort].Add(channel);
                        else
                            deviceListByType.Add(channelDevice.InterfacePort, new List<ICommunicationModel> { channel });
                    }
                }
                return deviceListByType;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Maps each device, by Id, to the registers of its items, using the DeviceConfig of the
        /// first item with that Id as the key. Every item must have a non-null DeviceConfig.
        /// </summary>
        public Dictionary<DeviceConfig, List<ModbusParameter>> SeparateByDevices(IEnumerable<ICommunicationModel> channels)
        {
            Dictionary<DeviceConfig, List<ModbusParameter>> result = new Dictionary<DeviceConfig, List<ModbusParameter>>();

            foreach (var deviceId in channels.GroupBy(x => x.DeviceConfig.Id))
            {
                result.Add(
                        channels.First(x => x.DeviceConfig.Id == deviceId.Key).DeviceConfig,
                        deviceId.Select(x => x.Register).ToList());
            }

            return result;
        }
        /// <summary>
        /// Copies each register's result into its channel. The timestamp is truncated to whole
        /// seconds, so 12:30:45.678 becomes 12:30:45.
        /// </summary>
        private void PrepareData(IEnumerable<Channel> channels)
        {
            var d = DateTime.Now;
            var now = new DateTime(d.Year, d.Month, d.Day, d.Hour, d.Minute, d.Second);

            foreach (var channel in channels)
            {
                var register = channel.Register;

                register.TimeStamp = now;

                channel.UpdateTime = now;
                // ExistData becomes true for every channel, even one whose read failed, which lets
                // CheckAlarmsAndWarning try to parse its Value.
                channel.ExistData = true;

                channel.ErrorCode = register.ErrorCode;

                // Value and DValue are updated only on success. On any error they keep their
                // previous values and only ErrorCode changes.
                if (!register.IsError)
                {
                    var value = register.ToString();
                    if (value.IsError)
                    {
                        channel.ErrorCode = (CommunicationErrors)value.ErrorCode;
                        continue;
                    }

                    channel.Value = value.Data;

                    var valueD = register.ToDouble();
                    if (valueD.IsError)
                    {
                        channel.ErrorCode = (CommunicationErrors)valueD.ErrorCode;
                        continue;
                    }

                    channel.DValue = valueD.Data;
                }
            }
        }

        /// <summary>
        /// Gives the sensor-error code to channels that read without error but whose Float32 value
        /// is below -1e10, the same sentinel that CheckAlarmsAndWarning skips.
        /// </summary>
        public void CheckSensorError(IEnumerable<Channel> channels)
        {
            var res = channels.Where(x => x.ErrorCode == 0);

            foreach (var channel in res)
            {
                var canParse = double.TryParse(channel.Value.Replace(",", "."), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var d);

                if (channel.Register.DataType == Common.DataType.Float32 && (canParse && d < -1.0E+10))
                {
                    channel.ErrorCode = CommunicationErrors.JalmenexSensorError;
                }
            }
        }

        /// <summary>
        /// Writes, for each unmarked channel, a row at the current time with value 0 and error code
        /// 200. The results of opening the databases are not checked; only the channel query's
        /// result is.
        /// </summary>
        private void WriteRegistrator_turnedOnError()
        {
            if (_dataDbManager.IsClosed())
            {
                _dataDbManager.Open();
            }

            if (_channelDbManager.IsClosed())
            {
                _channelDbManager.Open();
            }

            var infosResult = _channelDbManager.GetAllByMarked(false);
            if (!infosResult.IsError)
            {
                foreach (var info in infosResult.Data)
                {
                    _dataDbManager.Create(new Registrator.DAL.Db.Models.ChannelData((byte)info.Number, DateTime.Now.Ticks, 0, 200));
                }
            }
        }

        /// <summary>
        /// Connects with a timeout and uses the same limit for stream reads and writes. A timeout
        /// under 100 ms is replaced by 3000 ms, so a device ReadTimeout of 50 gives 3 s.
        /// </summary>
        private async Task<Result<TcpSocketClient>> CreateTcpClient(string ip, int port, TimeSpan timeout)
        {
            if (timeout.TotalMilliseconds < 100)
            {
                timeout = TimeSpan.FromMilliseconds(3000);
            }

            var tcpClient = new TcpSocketClient();

            try
            {
                var cts = new CancellationTokenSource(timeout);
                await tcpClient.ConnectAsync(ip, port, false, cts.Token);
                tcpClient.ReadStream.ReadTimeout = (int)timeout.TotalMilliseconds;
                tcpClient.WriteStream.WriteTimeout = (int)timeout.TotalMilliseconds;
            }
            catch (Exception exp)
            {
                // On any failure the client is disposed and a failed result with code 255 and the
                // exception message is returned.
                tcpClient.Dispose();

                return new Result<TcpSocketClient>(255, exp.Message);
            }

            return new Result<TcpSocketClient>(tcpClient);
        }
        /// <summary>
        /// Reads every parameter, first over Ethernet and then over USBCOM1. The parameters are the
        /// channels' own Register objects, so the error states set here are what PrepareData reads
        /// next.
        /// </summary>
        public void ReadData(Dictionary<InterfacePort, IEnumerable<ICommunicationModel>> channelsByInterface)
        {
            if (channelsByInterface.ContainsKey(InterfacePort.Ethernet))
            {
                // Сгруппируем по устройствам
                var channels = channelsByInterface[InterfacePort.Ethernet];
                var channelsByDevice = SeparateByDevices(channels);

                foreach (var kvp in channelsByDevice)
                {
                    DeviceConfig device = kvp.Key;
                    var parameters = kvp.Value;

                    var provider = new ModbusProvider();

                    // One blocking connect per device, with all of that device's parameters read
                    // over the same connection.
                    var tcpClientResult = CreateTcpClient(device.TcpAddress, (int)device.TcpPort, TimeSpan.FromMilliseconds(device.ReadTimeout)).Result;
                    if (tcpClientResult.IsError)
                    {
                        // A failed connect marks every parameter of this device with
                        // ConnectionError and the connection message, then moves to the next
                        // device.
                        foreach (var param in parameters)
                        {
                            param.IsError = true;
                            param.ErrorCode = CommunicationErrors.ConnectionError;
                            param.ErrorMessage = tcpClientResult.Message;
                        }
                        continue;
                    }

                    // Error state is cleared before reading so that provider.ReadData starts from
                    // a clean parameter. PrepareData then reads IsError, ErrorCode and the value.
                    foreach (var param in parameters)
                    {
                        param.IsError = false;
                        param.ErrorCode = CommunicationErrors.None;
                        param.ErrorMessage = "";
                    }

                    using (var client = new TcpSocketClientWrapper(tcpClientResult.Data))
                    using (var master = ModbusIpMaster.CreateIp(client))
                    {
                        foreach (var param in parameters)
                        {
                            provider.ReadData(master, (byte)device.Address, param);
                            var channel = channels.First(x => x.DeviceConfig.Id == device.Id && x.Register.Code == param.Code);
                        }
                    }
                }
            }

            if (channelsByInterface.ContainsKey(InterfacePort.USBCOM1))
            {
                var channels = channelsByInterface[InterfacePort.USBCOM1];
                // Сгруппируем по устройствам

                var channelsByDevice = SeparateByDevices(channels);


                foreach (var kvp in channelsByDevice)
                {
                    DeviceConfig device = kvp.Key;
                    var parameters = kvp.Value;

                    var provider = new ModbusProvider();

                    // The list of connected devices is fetched again for each device, and the
                    // first one is always used.
                    var devices = _serialFacade.GetConnectedDevices().Result;
                    if (!devices.Any())
                    {
                        foreach (var param in parameters)
                        {
                            param.IsError = true;
                            param.ErrorCode = CommunicationErrors.ConnectionError;
                            param.ErrorMessage = "No serial port";
                        }
                        // With no serial device, this device's parameters are marked and ReadData
                        // returns. The remaining serial devices of this call are not touched and
                        // keep their previous state.
                        return;
                    }

                    var deviceId = devices.FirstOrDefault();
                    IStreamResource stream = null;
                    try
                    {
                        stream = _serialFacade.CreatePortStream(deviceId, (int)device.SerialSpeed, device.SerialSetup).Result;
                    }
                    catch (Exception e)
                    {
                        stream?.Dispose();
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                        foreach (var param in parameters)
                        {
                            param.IsError = true;
                            // A failed port open marks the parameters with InterfaceNotImplemented
                            // and also returns from ReadData.
                            param.ErrorCode = CommunicationErrors.InterfaceNotImplemented;
                            param.ErrorMessage = "No serial port";
                        }
                        return;
                    }

                    using (stream)
                    {
                        foreach (var param in parameters)
                        {
                            param.IsError = false;
                            param.ErrorCode = CommunicationErrors.None;
                            param.ErrorMessage = "";
                        }

                        using (var master = ModbusSerialMaster.CreateRtu(stream))
                        {
                            stream.ReadTimeout = (int)device.ReadTimeout;
                            stream.WriteTimeout = (int)device.WriteTimeout;

                            // Timeouts under 100 ms fall back to 3000 ms, the same rule
                            // CreateTcpClient applies.
                            if (stream.ReadTimeout < 100)
                            {
                                stream.ReadTimeout = 3000;
                            }

                            if (stream.WriteTimeout < 100)
                            {
                                stream.WriteTimeout = 3000;
                            }

                            foreach (var param in parameters)
                            {
                                provider.ReadData(master, (byte)device.Address, param);
                                // Each serial read is followed by a 50 ms pause, so a device with
                                // 10 parameters takes at least 0.5 s per cycle.
                                System.Threading.Thread.Sleep(50);
                                var channel = channels.First(x => x.DeviceConfig.Id == device.Id && x.Register.Code == param.Code);
                            }
                        }
                    }
                }
            }

        }
    }
}
