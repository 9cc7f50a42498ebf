// Stand-in for Mono.Android's Android.Provider (Android is the host and is not on this machine): the
// settings-screen action names and Settings.Global, a table of the device's global settings that the code
// reads and writes (seeded with the device defaults for automatic time and time zone) so a test can read it.
using System.Collections.Generic;
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";
        public const string ActionWirelessSettings = "android.settings.WIRELESS_SETTINGS";

        public class SettingNotFoundException : Java.Lang.Exception
        {
            public SettingNotFoundException(string name) : base(name)
            {
            }
        }

        public static class Global
        {
            public static readonly Dictionary<string, int> Values = new Dictionary<string, int>
            {
                { "auto_time", 1 },
                { "auto_time_zone", 1 },
            };

            public static int GetInt(ContentResolver cr, string name)
            {
                lock (Values)
                {
                    if (Values.TryGetValue(name, out var value))
                    {
                        return value;
                    }
                }

                throw new SettingNotFoundException(name);
            }

            public static bool PutInt(ContentResolver cr, string name, int value)
            {
                lock (Values)
                {
                    Values[name] = value;
                }

                return true;
            }
        }
    }
}
