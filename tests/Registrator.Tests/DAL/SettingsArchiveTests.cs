/*
 * Round-trips the settings archive. SettingsExporter writes the channel, device and relay
 * configuration and the user templates to a password-protected file with the sync manager's
 * extension, and SettingsImporter reads it back. One test compares the restored configuration by
 * JSON and the templates by name and content, sorted by name. The other test expects an error and
 * no data when a different password is given.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Registrator.DAL;
using Registrator.DAL.Db.Models;
using Registrator.DAL.Exporter;
using Registrator.DAL.Importer;
using Registrator.DAL.Sync;
using Xunit;

namespace Registrator.Tests.DAL
{
    public class SettingsArchiveTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own folder, which Dispose deletes with the archive.
        /// </summary>
        private readonly string root = Directory.CreateTempSubdirectory("dal-settings").FullName;

        public void Dispose() => Directory.Delete(root, true);

        /// <summary>
        /// Two channels, one device, one relay and two templates. The second channel uses the short
        /// constructor, so its default values must also come through the archive unchanged.
        /// </summary>
        private static SettingsData Settings() => new SettingsData(
            new ConfData(
                new IChannelConfData[]
                {
                    new ChannelConfData(1, 1, "T1", 4, "°C", "value", 100, -5, 50, 0, 40, "#ff0000", true, 3),
                    new ChannelConfData(2, 2, "P", 4, "bar", "ain.h", 200),
                },
                new IDeviceConfData[] { new DeviceConfData(4, "module", "127.0.0.1", 1502, 0, 0, "user_1", 1, 9600, 2, 1000, 500, true, 100) },
                new IRelayConfData[] { new RelayConfData(1, 1, 4, 2, "value > 10", "relay2", 16) }),
            new IUserTemplateData[]
            {
                new UserTemplateData("user_1", "{\"parameters\":[],\"categories\":[]}"),
                new UserTemplateData("user_2", "{\"parameters\":[{\"code\":\"c1\"}]}"),
            });

        [Fact]
        public void The_settings_archive_reads_back_into_the_same_configuration_and_templates()
        {
            // The stick subfolder does not exist beforehand, so Write must create it for the test
            // to pass.
            var path = Path.Combine(root, "stick", "settings." + SettingsSyncManager.FileExt);
            var settings = Settings();
            // The same password is given to the exporter here and to the importer below.
            var written = new SettingsExporter().Write(settings, path, "pa55");
            Assert.False(written.IsError, written.Message);

            var read = new SettingsImporter().Read(path, "pa55");
            Assert.False(read.IsError, read.Message);
            Assert.Equal(JsonConvert.SerializeObject(settings.ConfData), JsonConvert.SerializeObject(read.Data.ConfData));
            // Templates are compared as (Name, Content) pairs. Only the read side is sorted,
            // because the source array is already in name order.
            Assert.Equal(settings.UserTemplateData.Select(it => (it.Name, it.Content)),
                read.Data.UserTemplateData.Select(it => (it.Name, it.Content)).OrderBy(it => it.Name));
        }

        [Fact]
        public void A_wrong_password_is_an_error()
        {
            var path = Path.Combine(root, "settings." + SettingsSyncManager.FileExt);
            Assert.False(new SettingsExporter().Write(Settings(), path, "pa55").IsError);

            var read = new SettingsImporter().Read(path, "other");
            Assert.True(read.IsError);
            // A failed read gives no partial settings.
            Assert.Null(read.Data);
        }
    }
}
