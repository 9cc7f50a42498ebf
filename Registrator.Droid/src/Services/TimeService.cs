/*
 * Changes the device clock settings. It turns network-provided time and time zone on or off
 * through the global auto_time and auto_time_zone settings, and sets the wall clock through
 * AlarmManager.
 */
using Android.App;
using Android.Content;
using Android.Icu.Util;
using Android.Runtime;
using Registrator.Core.Service;
using System;
using Xamarin.Essentials;

namespace Registrator.Droid.Services
{
    public class TimeService : ITimeService
    {
        Context _context;
        public TimeService(Context context)
        {
            _context = context;
        }

        public void SetMode(bool networkTime, bool networkTimezone)
        {
            // Writes only when the stored value is the opposite of the wanted one. For example,
            // networkTime true writes 1 only if the setting currently reads 0.
            if (Android.Provider.Settings.Global.GetInt(_context.ContentResolver, "auto_time") == (networkTime ? 0 : 1))
            {
                Android.Provider.Settings.Global.PutInt(_context.ContentResolver, "auto_time", networkTime ? 1 : 0);
            }

            if (Android.Provider.Settings.Global.GetInt(_context.ContentResolver, "auto_time_zone") == (networkTimezone ? 0 : 1))
            {
                Android.Provider.Settings.Global.PutInt(_context.ContentResolver, "auto_time_zone", networkTimezone ? 1 : 0);
            }
        }

        public void SetTime(DateTime date)
        {
            Calendar c = Calendar.Instance;
            // Java months are zero-based, hence Month - 1. The date is read in the device's
            // default time zone, and milliseconds keep the current value from Calendar.Instance.
            c.Set(date.Year, date.Month - 1, date.Day, date.Hour, date.Minute, date.Second);

            _context.GetSystemService(Context.AlarmService).JavaCast<AlarmManager>().SetTime(c.TimeInMillis);
        }


    }
}
