// Stands in for Xamarin.Essentials.AppInfo: the app's version is the entry assembly's version.
using System;
using System.Reflection;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        public static Version Version =>
            (Assembly.GetEntryAssembly() ?? typeof(AppInfo).Assembly).GetName().Version;
    }
}
