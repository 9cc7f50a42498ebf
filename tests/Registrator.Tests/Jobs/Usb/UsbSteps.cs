using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Widget;
using AndroidHost;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ModbusDevice;
using MvvmCross.Binding.Bindings.Target.Construction;
using Registrator.Core;
using Registrator.Core.Communication;
using Registrator.Core.EventLog;
using Registrator.Core.Models;
using Registrator.Core.Models.Managment;
using Registrator.Core.Templates;
using Registrator.Core.Usb;
using Registrator.Tests.Start;
using Registrator.UI.ViewModels;
using Xunit;

namespace Registrator.Tests.Jobs.Usb
{
    /// <summary>What the USB stick and registrator settings jobs share: the stick, a measuring channel, the archiving timer, the files.</summary>
    public static class UsbSteps
    {
        private static readonly object Sync = new object();
        private static Slave module;
        private static string moduleName;

        /// <summary>
        /// Plugs in a stick with a fresh uuid as the host's --usb does (after unplugging any stick left in) and waits
        /// until the main screen counts its days.
        /// </summary>
        public static string PlugStick(this AppFixture app, MainViewModel main)
        {
            app.Device.DetachStick();
            AppFixture.WaitUntil(() => main.UsbDays == -1, "no stick in");
            var uuid = $"{Guid.NewGuid():N}".Substring(0, 8).ToUpperInvariant().Insert(4, "-");
            var errors = new List<AttachUsbError>();
            EventHandler<AttachUsbError> onError = (s, e) => errors.Add(e);
            var usb = app.IoC.Resolve<IUsbFacade>();
            usb.AttachError += onError;
            try
            {
                app.Device.AttachStick(uuid);
                AppFixture.WaitUntil(() => main.UsbDays != -1, "the main screen shows the stick's days");
            }
            catch (TimeoutException e)
            {
                // The app takes a stick only as the one new mount folder; say what else was there.
                throw new TimeoutException($"{e.Message}; attach errors: {string.Join(", ", errors)}; mounted: "
                    + string.Join(", ", Directory.GetDirectories(AndroidDevice.MediaPath)) + "; USB devices: "
                    + string.Join(", ", Android.Hardware.Usb.UsbManager.ConfiguredDevices), e);
            }
            finally
            {
                usb.AttachError -= onError;
            }

            return uuid;
        }

        public static string StickFolder(string uuid) => Path.Combine(AndroidDevice.MediaPath, uuid);

        /// <summary>The stick's day files of the archive (in the export folder on it), by extension.</summary>
        public static string[] DayFiles(string uuid, DateTime day, string extension) =>
            Directory.Exists(StickFolder(uuid))
                ? Directory.GetFiles(StickFolder(uuid), $"{day:yyyy-MM-dd}.{extension}", SearchOption.AllDirectories)
                : new string[0];

        /// <summary>Empties the stick, so that what an export writes next can be seen.</summary>
        public static void EmptyStick(string uuid)
        {
            foreach (var dir in Directory.GetDirectories(StickFolder(uuid)))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// The module stand-in (holding register 0 = 1234) and an input module on it with one channel, added once
        /// through the app's services (another job's screens) and again if something removed them; returns the channel number.
        /// </summary>
        public static byte MeasuringChannel(this AppFixture app, out string name)
        {
            lock (Sync)
            {
                var managment = app.IoC.Resolve<IManagmentFacade>();
                if (module == null)
                {
                    module = new Slave();
                    module.Bank.Holding[0] = 1234;
                    module.Start();
                    moduleName = "USB-модуль " + Guid.NewGuid().ToString("N").Substring(0, 6);
                }

                name = moduleName;
                var device = managment.GetDevices(DeviceFilter.Input).Data?.FirstOrDefault(d => d.Name == moduleName);
                var deviceId = device?.Id ?? AddModule(app, moduleName, module.Port, DeviceFilter.Input, "user",
                    new ModbusParameter("p", 0, new Dictionary<string, string> { { "ru-RU", "p" } }, Registrator.Core.Common.DataType.Uint16,
                        ModbusReadFunction.ReadHoldingRegisters, ModbusWriteFunction.None,
                        MiscUtil.Conversion.Endianness.BigEndian, MiscUtil.Conversion.Endianness.BigEndian, false, 0, 0, 1));
                var channel = managment.GetChannels().Data.FirstOrDefault(c => c.Name == moduleName);
                if (channel == null)
                {
                    var added = managment.AddChannel(managment.InitAddChannel(), new AddChannelForm(moduleName, deviceId,
                        managment.GetEmptyNumbers().Data.First(), "p", true, "#FF0000", "", 0, 0, 0, 0, false, false, false, false));
                    Assert.False(added.IsError, added.Message);
                    channel = managment.GetChannels().Data.First(c => c.Name == moduleName);
                }

                return (byte)channel.Number;
            }
        }

        /// <summary>A module over Modbus TCP on 127.0.0.1, on a user copy of a template, as the module screens make it.</summary>
        public static int AddModule(AppFixture app, string name, int port, DeviceFilter filter, string template, params ModbusParameter[] parameters)
        {
            var templates = app.IoC.Resolve<ITemplateManagmentFacade>();
            var code = templates.CreateTempUserTemplate(template);
            if (parameters.Length == 0)
            {
                var shipped = templates.LoadTemplate(template);
                Assert.False(shipped.IsError, shipped.Message);
                var copied = templates.AddParameters(code.FullCode, shipped.Data.Parameters);
                Assert.False(copied.IsError, copied.Message);
            }

            foreach (var parameter in parameters)
            {
                var added = templates.AddParameter(code.FullCode, parameter);
                Assert.False(added.IsError, added.Message);
            }

            var result = app.IoC.Resolve<IManagmentFacade>().AddDevice(new AddDeviceForm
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
            return result.Data;
        }

        /// <summary>The stored readings of a channel in a period (the archive the trend screens read), oldest first.</summary>
        public static IReadOnlyList<ChannelData> Readings(this AppFixture app, byte channel, DateTime from, DateTime to)
        {
            var result = app.IoC.Resolve<IManagmentFacade>().GetData(null, channel, from, to, CancellationToken.None).Result;
            return result.IsError || result.Data?.Data == null
                ? new List<ChannelData>()
                : result.Data.Data.Where(d => d.DateTime >= from && d.DateTime <= to).OrderBy(d => d.DateTime).ToList();
        }

        /// <summary>Waits until at least the given number of readings of the channel are stored today and returns them.</summary>
        public static IReadOnlyList<ChannelData> WaitReadings(this AppFixture app, byte channel, int count)
        {
            IReadOnlyList<ChannelData> readings = null;
            AppFixture.WaitUntil(() => (readings = app.Readings(channel, DateTime.Today, DateTime.Now)).Count >= count, $"{count} stored readings");
            return readings;
        }

        /// <summary>The journal's messages of the last hour and the next (what the event journal screen reads).</summary>
        public static IReadOnlyList<string> Journal(this AppFixture app)
        {
            var log = app.IoC.Resolve<IEventLogFacade>().GetLog(null, DateTime.Now.AddHours(-1), DateTime.Now.AddHours(1), CancellationToken.None).Result;
            Assert.False(log.IsError, log.Message);
            return log.Data.Select(e => e.Message).ToList();
        }

        /// <summary>What the main screen's USB indicator shows for its UsbDays (the layout's "UsbState UsbDays" binding).</summary>
        public static string UsbStateText(this AppFixture app, long usbDays)
        {
            var view = new TextView(Android.App.Application.Context, null);
            Assert.True(app.IoC.Resolve<IMvxTargetBindingFactoryRegistry>().TryCreateBinding(view, "UsbState", out var binding));
            binding.SetValue(usbDays);
            return view.Text;
        }

        /// <summary>
        /// One step of the archiving timer: the handler the export controller's own timer runs when it elapses (its
        /// interval is 30 min, so the test runs that handler instead of waiting for it).
        /// </summary>
        public static void ArchivingTimerElapses(this AppFixture app)
        {
            var controller = Field(app.IoC.Resolve<IUsbFacade>(), "_usbDevController");
            var syncManager = Field(Field(controller, "usbDeviceDataSyncManager"), "sdDataSyncManager");
            syncManager.GetType().GetMethod("InnerHandleTimer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(syncManager, null);
        }

        /// <summary>The export controller that the USB facade drives.</summary>
        public static Registrator.Export.UsbDeviceController ExportController(this AppFixture app) =>
            (Registrator.Export.UsbDeviceController)Field(app.IoC.Resolve<IUsbFacade>(), "_usbDevController");

        /// <summary>The export controller's file type (what it writes on the stick).</summary>
        public static Registrator.DAL.Sync.FileType ExportFileType(this AppFixture app) =>
            app.ExportController().Conf.FileType;

        private static object Field(object owner, string name)
        {
            for (var type = owner.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (field != null)
                {
                    return field.GetValue(owner);
                }
            }

            throw new MissingFieldException(owner.GetType().Name, name);
        }

        /// <summary>The times (HH:mm:ss) of the rows of a day's CSV that hold a value or an error of the channel.</summary>
        public static IReadOnlyList<string> CsvRowTimes(string csvFile, int channel)
        {
            var lines = File.ReadAllLines(csvFile);
            var column = Array.IndexOf(lines[0].Split(';'), $"Значение канала {channel}");
            Assert.True(column > 0, "the CSV has a column of channel " + channel);
            return lines.Skip(1).Select(l => l.Split(';'))
                .Where(f => f.Length > column + 3 && (f[column].Trim() != "" || f[column + 3].Trim() != ""))
                .Select(f => f[0]).ToList();
        }

        /// <summary>The sheet names of a workbook and the texts of the cells of one of them.</summary>
        public static (IReadOnlyList<string> Sheets, IReadOnlyList<string> Texts) Workbook(string xlsxFile, string sheet)
        {
            using (var document = SpreadsheetDocument.Open(xlsxFile, false))
            {
                var sheets = document.WorkbookPart.Workbook.Descendants<Sheet>().ToList();
                var found = sheets.FirstOrDefault(s => s.Name == sheet);
                var texts = found == null
                    ? new List<string>()
                    : ((WorksheetPart)document.WorkbookPart.GetPartById(found.Id)).Worksheet.Descendants<Cell>().Select(c => c.InnerText).ToList();
                return (sheets.Select(s => s.Name.Value).ToList(), texts);
            }
        }
    }
}
