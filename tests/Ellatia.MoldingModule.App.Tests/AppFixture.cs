using System;
using System.IO;
using Ellatia.MoldingModule.App.Droid;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ellatia.MoldingModule.App.Tests
{
    // Every test class that drives the app is in this collection: Xamarin.Forms' state is
    // global, so the app boots once and the tests run one after another in it.
    [CollectionDefinition(Name)]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
        public const string Name = "App";
    }

    // Boots the real app once through its MainActivity on the text-mode device, with the local
    // database in a temporary folder.
    public class AppFixture : IDisposable
    {
        public AppFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "molding-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            // SpecialFolder.LocalApplicationData (the app's SQLite file, Essentials' FileSystem)
            // is $XDG_DATA_HOME on Linux; it must be set before the app first asks for it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);

            StartSyncServer();

            Device = Launcher.Start(typeof(MainActivity).Assembly);
            StartPage = Device.CurrentPage;
            StartScreen = Device.Screen();
        }

        public TextDevice Device { get; }

        // The page and screen right after the start, before any test acted on the app.
        public Xamarin.Forms.Page StartPage { get; }

        public string StartScreen { get; }

        public string DataFolder { get; }

        // Hook for the sync server stand-in (stubs/SyncServer): start it here on a free
        // 127.0.0.1 port and set MOLDING_SYNC_HOST to its address; the app reads the variable
        // once (DataConnection.host), so this must run before the app starts.
        void StartSyncServer()
        {
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(DataFolder, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
