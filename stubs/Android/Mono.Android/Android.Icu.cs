// Stand-in for Mono.Android's Android.Icu.Util and Android.Icu.Text (Android is the host and is not on this
// machine): Calendar in the default time zone as the code uses it; Android.Icu.Text is only named in a using line.
using System;

namespace Android.Icu.Util
{
    public class Calendar : Java.Lang.Object
    {
        private DateTimeOffset instant;

        private Calendar(DateTimeOffset instant)
        {
            this.instant = instant;
        }

        public static Calendar Instance => new Calendar(DateTimeOffset.Now);

        /// <summary>Month is zero-based, as in Java; milliseconds stay as they were.</summary>
        public void Set(int year, int month, int date, int hourOfDay, int minute, int second)
        {
            var local = new DateTime(year, 1, 1, hourOfDay, minute, second, instant.Millisecond, DateTimeKind.Unspecified)
                .AddMonths(month).AddDays(date - 1);
            instant = new DateTimeOffset(local, TimeZoneInfo.Local.GetUtcOffset(local));
        }

        public long TimeInMillis
        {
            get => instant.ToUnixTimeMilliseconds();
            set => instant = DateTimeOffset.FromUnixTimeMilliseconds(value).ToLocalTime();
        }
    }
}

namespace Android.Icu.Text
{
    // Named only in a using line of the project's code; nothing of it is called.
    internal static class NamespaceMarker
    {
    }
}
