/*
 * Defines the app's on-device storage layout. Static properties give the folder paths, and the
 * constructor creates those folders and fills in one file path per database plus the server list
 * path. Only constructing an instance creates the folders, so code that uses the static paths
 * before then may find them missing. The JSON settings file names are fixed values exposed as
 * properties.
 */
using Registrator.UI.Services;
using System.IO;

namespace Registrator.Droid.Services
{
    public class PathService : IPathService
    {
        /// <summary>
        /// All paths are under the app's files folder; the store, update, templates and info
        /// folders sit inside MainPath.
        /// </summary>
        public static string MainPath => Root + "/jalmenex";
        public static string AppPath => Root + "/jalmenex/store";
        public static string UpdatePath => Root + "/jalmenex/update";
        public static string TemplatesPath => Root + "/jalmenex/store/templates";
        public static string InfoPath => Root + "/jalmenex/info";

        /// <summary>
        /// Evaluated on every access rather than cached, so it needs Application.Context to be
        /// available whenever any path property is read.
        /// </summary>
        private static string Root => Android.App.Application.Context.FilesDir.AbsolutePath;

        public string ActualVersionFileName { get; } = "actual_version.json";
        public string UpdateInfoFileName { get; } = "update_info.json";
        public string SystemSettingsFileName { get; } = "system_settings.json";
        public string ResetCounterFileName { get; } = "reset_counter.json";


        public string DeviceDbPath { get; }
        public string ChannelDbPath { get; }
        public string ChannelConfDbPath { get; }
        public string DataDbPath { get; }
        public string RelayConfDbPath { get; }
        public string RelayDataDbPath { get; }
        public string EventDataDbPath { get; }
        public string TriggerDbPath { get; }
        public string AlarmDbPath { get; }
        public string UserDbPath { get; }

        public string ServerListPath { get; }

        public PathService()
        {
            // CreateDirectory does nothing for an existing folder and also creates missing
            // parents, so building another instance is harmless.
            System.IO.Directory.CreateDirectory(MainPath);
            System.IO.Directory.CreateDirectory(AppPath);
            System.IO.Directory.CreateDirectory(UpdatePath);
            System.IO.Directory.CreateDirectory(TemplatesPath);
            System.IO.Directory.CreateDirectory(InfoPath);

            // Every database file sits in the store folder, for example
            // Root/jalmenex/store/channel.db.
            var dbPath = AppPath + "/";

            ChannelDbPath = Path.Combine(dbPath, "channel.db");
            ChannelConfDbPath = Path.Combine(dbPath, "channel_conf.db");
            DeviceDbPath = Path.Combine(dbPath, "device.db");
            DataDbPath = Path.Combine(dbPath, "data.db");
            RelayConfDbPath = Path.Combine(dbPath, "relay.db");
            RelayDataDbPath = Path.Combine(dbPath, "relay_data.db");
            EventDataDbPath = Path.Combine(dbPath, "events_data.db");
            TriggerDbPath = Path.Combine(dbPath, "triggers.db");            
            AlarmDbPath = Path.Combine(dbPath, "alarms.db");
            UserDbPath = Path.Combine(dbPath, "users.db");
            // Path.Combine with a single argument returns it unchanged, so this resolves to
            // UpdatePath/server_list.json.
            ServerListPath = Path.Combine(UpdatePath, Path.Combine("server_list.json"));
        }


    }
}
