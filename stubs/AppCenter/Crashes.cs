// Stands in for Microsoft.AppCenter.Crashes.Crashes (crash reporting service): writes each
// reported error to the console instead of sending it.
using System;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            Console.WriteLine($"[Crashes.TrackError] {exception}");
        }
    }
}
