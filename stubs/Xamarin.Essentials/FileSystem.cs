// Stand-in for Xamarin.Essentials FileSystem: the phone stand-in sets the app's data folder.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        static string _appDataDirectory = Path.Combine(AppContext.BaseDirectory, "AppData");

        public static string AppDataDirectory
        {
            get => Directory.CreateDirectory(_appDataDirectory).FullName;
            set => _appDataDirectory = value;
        }

        public static string CacheDirectory => Directory.CreateDirectory(Path.Combine(AppDataDirectory, "Cache")).FullName;
    }
}
