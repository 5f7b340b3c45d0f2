using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using SyncServer;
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
            StartErrors = Device.Errors;
        }

        public TextDevice Device { get; }

        // The page and screen right after the start, before any test acted on the app.
        public Xamarin.Forms.Page StartPage { get; }

        public string StartScreen { get; }

        public System.Collections.Generic.IReadOnlyList<string> StartErrors { get; }

        public string DataFolder { get; }

        // Runs app code on the device's main thread and waits for it.
        public T OnMain<T>(Func<Task<T>> work)
        {
            return Device.Loop.Invoke(work).GetAwaiter().GetResult();
        }

        public void OnMain(Func<Task> work)
        {
            Device.Loop.Invoke(work).GetAwaiter().GetResult();
        }

        // Logs in through the login page with a seeded PIN and lands on the active shifts.
        public void LogIn(string pin = "1111")
        {
            Device.Go("//LoginPage");
            Device.Type(Device.Find("PIN"), pin);
            Device.Tap(Device.Find("Login"));
            ShiftsForJobs.WaitForPage<Views.ActiveShiftsPage>(this);
        }

        public WebApplication Server { get; private set; }

        public SyncStore Store { get; private set; }

        // The sync server stand-in (stubs/SyncServer) on a free 127.0.0.1 port; the app reads
        // MOLDING_SYNC_HOST once (DataConnection.host), so this runs before the app starts.
        void StartSyncServer()
        {
            Server = SyncServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            Server.StartAsync().GetAwaiter().GetResult();
            Store = Server.Services.GetRequiredService<SyncStore>();
            Environment.SetEnvironmentVariable("MOLDING_SYNC_HOST", Server.Urls.First());
        }

        public void Dispose()
        {
            Server.StopAsync().GetAwaiter().GetResult();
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
