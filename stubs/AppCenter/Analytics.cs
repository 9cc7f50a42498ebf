// Stands in for Microsoft.AppCenter.Analytics.Analytics (usage reporting service): writes each
// event name to the console instead of sending it.
using System;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name)
        {
            Console.WriteLine($"[Analytics.TrackEvent] {name}");
        }
    }
}
