// Stands in for Xamarin.Essentials.FileSystem: the app's data folder is set by the host
// (default: "AppData" under the current directory); it is created when read.
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        private static string _appDataDirectory = Path.Combine(Directory.GetCurrentDirectory(), "AppData");

        public static string AppDataDirectory
        {
            get
            {
                Directory.CreateDirectory(_appDataDirectory);
                return _appDataDirectory;
            }
            set
            {
                _appDataDirectory = value;
            }
        }
    }
}
