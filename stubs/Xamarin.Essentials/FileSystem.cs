// Stand-in for Xamarin.Essentials' FileSystem: the app's data folder is the user's local
// application data folder, as it is on Android.
using System;
using System.IO;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        public static string AppDataDirectory
        {
            get
            {
                var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
                Directory.CreateDirectory(path);
                return path;
            }
        }
    }
}
