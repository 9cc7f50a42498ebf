/*
 * Writes readings and events with each exporter (CSV, Excel, a combined workbook, a password zip)
 * into a temp folder, reads them back with the matching importer, and compares the results as
 * sorted tuples. Row times come from At, so a test fails on any lost or shifted time as well as on
 * any lost value. The binary test builds its input by hand instead. Data() builds a new ExportData
 * on each call, so tests share nothing but the static readings and events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Registrator.DAL;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;
using Registrator.DAL.Importer;
using Xunit;

namespace Registrator.Tests.DAL
{
    public class ExportImportTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes with everything in it.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("dal-export").FullName;
        private static readonly DateTime Day = new DateTime(2024, 3, 5);
        /// <summary>
        /// The Excel and zip exporters take this; the zip test expects its serial number and device
        /// name to come back.
        /// </summary>
        private static readonly IRegistratorInfo Info = new RegistratorInfo(Day.Ticks, "SN-0042", "00:11:22:33:44:55", "1.4.2", "Рег-1");

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Ticks of a time on Day: At(5) is 10:00:05 that day.
        /// </summary>
        private static long At(int second) => Day.AddHours(10).AddSeconds(second).Ticks;

        // Channel 2 has an error at 10:00:05: an error reading is written without its value.
        private static readonly IChannelData[] Readings =
        {
            new ChannelData(1, At(0), 1.25, (short)0), new ChannelData(2, At(0), 100.001, (short)0),
            new ChannelData(1, At(5), -3.5, (short)0), new ChannelData(2, At(5), 0.0, (short)12),
            new ChannelData(1, At(10), 20.125, (short)0), new ChannelData(2, At(10), 99.999, (short)0),
        };

        private static readonly IEventData[] Events =
        {
            new EventData(2, 1, At(3), "Порог превышен", 1, 0, "admin"),
            new EventData(0, 0, At(7), "Вход", 0, 3, "oper"),
        };

        /// <summary>
        /// The one alarm entry, for channel 1, holds the limits -10 and 30 that AssertAlarmLimits
        /// checks after each import.
        /// </summary>
        private static ExportData Data() => new ExportData(
            new IChannelConfData[]
            {
                new ChannelConfData(1, 1, "T1", 4, "°C", "value", Day.Ticks),
                new ChannelConfData(2, 2, "P", 4, "bar", "value", Day.Ticks),
            },
            Readings,
            new IChannelDataConfData[] { new ChannelDataConfData(1, At(0), -10.0, 30.0, 0.0, 0.0, 3) });

        /// <summary>
        /// Sorting by time and then by channel makes the comparison blind to importer order; the
        /// three times with two channels each give one fixed order. Values are compared exactly, so
        /// 100.001 and 20.125 must survive the text formats unchanged.
        /// </summary>
        private static IEnumerable<(byte, long, double, short)> Rows(IEnumerable<IChannelData> data) =>
            data.Select(it => (it.ChannelId, it.DateTime, it.Value, it.ErrorCode)).OrderBy(it => it.Item2).ThenBy(it => it.Item1);

        /// <summary>
        /// Sorted by time alone, which is enough because the two events differ in time; UserId is
        /// not in the tuple and is checked only for Excel.
        /// </summary>
        private static IEnumerable<(long, string, int, int, byte, string)> Rows(IEnumerable<IEventData> data) =>
            data.Select(it => (it.DateTime, it.Value, it.EventType, it.EventCategory, it.ChannelNumber, it.UserName)).OrderBy(it => it.Item1);

        private string File(string name) => Path.Combine(root, name);

        /// <summary>
        /// First throws if no configuration for channel 1 came back, which also fails the test.
        /// </summary>
        private static void AssertAlarmLimits(IEnumerable<IChannelDataConfData> conf)
        {
            var channel1 = conf.First(it => it.ChannelId == 1);
            Assert.Equal((-10.0, 30.0), (channel1.AlarmMinLevel, channel1.AlarmMaxLevel));
        }

        [Fact]
        public void Readings_and_events_in_csv_read_back_with_the_same_values_times_and_error_codes()
        {
            Assert.False(new DataCsvExporter().Write(File("data.csv"), Data()).IsError);
            Assert.False(new EventCsvExporter().Write(File("event.csv"), new ExportEvent(Events)).IsError);

            var data = new DataCsvImporter(Day).Read(File("data.csv"));
            Assert.False(data.IsError, data.Message);
            // The error reading holds 0.0 in Readings, so this passes only if the importer gives a
            // value-less reading the value 0.
            Assert.Equal(Rows(Readings), Rows(data.Data.Data));
            AssertAlarmLimits(data.Data.DataConf);

            var events = new EventCsvImporter(Day).Read(File("event.csv"));
            Assert.False(events.IsError, events.Message);
            Assert.Equal(Rows(Events), Rows(events.Data.Data));
        }

        [Fact]
        public void Readings_and_events_in_excel_read_back_with_the_same_values_times_and_error_codes()
        {
            Assert.False(new DataExcelExporter(Info).Write(File("data.xlsx"), Data()).IsError);
            Assert.False(new EventExcelExporter(Info).Write(File("event.xlsx"), new ExportEvent(Events)).IsError);

            var data = new DataExcelImporter().Read(File("data.xlsx"));
            Assert.False(data.IsError, data.Message);
            Assert.Equal(Rows(Readings), Rows(data.Data.Data));
            AssertAlarmLimits(data.Data.DataConf);

            var events = new EventExcelImporter().Read(File("event.xlsx"));
            Assert.False(events.IsError, events.Message);
            Assert.Equal(Rows(Events), Rows(events.Data.Data));
            // Only the Excel event import is expected to keep user ids: 0 for the earlier event
            // and 3 for the later one.
            Assert.Equal(new[] { 0, 3 }, events.Data.Data.OrderBy(it => it.DateTime).Select(it => it.UserId));

            // One workbook with both, its event sheet last, read for the readings alone.
            var both = new ExportDataEx(Data().ChannelConf, Readings, Data().DataConf, Events);
            Assert.False(new ExcelExporterEx(Info).Write(File("both.xlsx"), both, new ExportConf()).IsError);
            // Asks for data only, so the expected result is all six readings and no events, though
            // the workbook holds both.
            var onlyData = new ExcelImporterEx(Day).Read(File("both.xlsx"), ImportType.data);
            Assert.False(onlyData.IsError, onlyData.Message);
            Assert.Equal(Rows(Readings), Rows(onlyData.Data.Data));
            Assert.Empty(onlyData.Data.Events);
        }

        [Fact]
        public void The_zip_archive_reads_back_with_its_password_and_not_without()
        {
            var zip = File("export.zip");
            var written = new ZipExporter(Info).Export(new DataCsvExporter(), new EventCsvExporter(), Data(), new ExportEvent(Events), "pa55", zip);
            Assert.False(written.IsError, written.Message);

            var read = new ZipImporter().Read(zip, "pa55");
            Assert.False(read.IsError, read.Message);
            Assert.Equal(Rows(Readings), Rows(read.Data.Data));
            AssertAlarmLimits(read.Data.DataConf);
            Assert.Equal(Rows(Events), Rows(read.Data.Events));
            Assert.Equal(("SN-0042", "Рег-1"), (read.Data.RegistratorInfo.SerialNumber, read.Data.RegistratorInfo.DeviceName));

            // A wrong password and a missing one must each come back as an error result rather
            // than an exception.
            Assert.True(new ZipImporter().Read(zip, "wrong").IsError);
            Assert.True(new ZipImporter().Read(zip, null).IsError);
        }

        [Fact]
        public void The_binary_importer_reads_the_layout_of_the_format()
        {
            // version 3: ushort version, byte 1, byte channel count; per channel: byte number, ushort count;
            // per reading: long ticks, short error code, then value, alarm min, alarm max, warning min,
            // warning max, each as a length byte (8 = a double follows, 0 = none).
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // Version 3, then the byte 1, then a count of two channels.
            w.Write((ushort)3); w.Write((byte)1); w.Write((byte)2);
            // Channel 5, with two readings.
            w.Write((byte)5); w.Write((ushort)2);
            // Value 7.5, alarm min -1, alarm max 9, no warning min, warning max 8.
            w.Write(At(0)); w.Write((short)0); w.Write((byte)8); w.Write(7.5); w.Write((byte)8); w.Write(-1.0); w.Write((byte)8); w.Write(9.0); w.Write((byte)0); w.Write((byte)8); w.Write(8.0);
            // Error code 33 with no value; the expected row at 849 holds 0 for it.
            w.Write(At(1)); w.Write((short)33); w.Write((byte)0); w.Write((byte)8); w.Write(-1.0); w.Write((byte)8); w.Write(9.0); w.Write((byte)0); w.Write((byte)8); w.Write(8.0);
            // Channel 9, with one reading whose four limits are all absent.
            w.Write((byte)9); w.Write((ushort)1);
            w.Write(At(2)); w.Write((short)0); w.Write((byte)8); w.Write(0.125); w.Write((byte)0); w.Write((byte)0); w.Write((byte)0); w.Write((byte)0);
            // Rewinds the stream; without this the importer would start at the end and find
            // nothing.
            stream.Position = 0;

            var read = new DataBinaryImporter().Read(stream);
            Assert.False(read.IsError, read.Message);
            Assert.Equal(new (byte, long, double, short)[] { (5, At(0), 7.5, 0), (5, At(1), 0, 33), (9, At(2), 0.125, 0) }, Rows(read.Data.Data));
            var conf = read.Data.DataConf.Single(it => it.ChannelId == 5);
            // Channel 5 has three limits present and expects the flags 2|1|4 (7); channel 9 has
            // none and expects 0.
            Assert.Equal((-1.0, 9.0, 8.0, (byte)(2 | 1 | 4)), (conf.AlarmMinLevel, conf.AlarmMaxLevel, conf.WarningMaxLevel, conf.EnableAlarmWarning));
            Assert.Equal(0, read.Data.DataConf.Single(it => it.ChannelId == 9).EnableAlarmWarning);
        }
    }
}
