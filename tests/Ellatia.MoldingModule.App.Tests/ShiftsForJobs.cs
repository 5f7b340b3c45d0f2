using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    // Shared by the job tests: a new shift picked on the active shifts page, targets found by
    // their kind, the wait for what the user sees, and another tablet on the hub.
    static class ShiftsForJobs
    {
        public static readonly Guid JobCard1 = new Guid("10000000-0000-0000-0000-000000000001");
        public static readonly Guid LineItem1 = new Guid("20000000-0000-0000-0000-000000000001");
        public static readonly Guid JobCard2 = new Guid("10000000-0000-0000-0000-000000000002");
        public static readonly Guid LineItem2 = new Guid("20000000-0000-0000-0000-000000000003");

        // Syncs the seed down, stores an active shift as NewInboundShiftViewModel does, logs in and
        // picks the shift by its date, which lands on its dashboard.
        public static Shift Open(AppFixture app, Guid jobCard, Guid lineItem, DateTime date)
        {
            var shift = new Shift { Id = Guid.NewGuid(), Action = "Inbound", ShiftDayNight = "Day", Date = date, JobCardId = jobCard, JobCardLineItemId = lineItem, isActive = true, isDirty = true };
            app.OnMain(() => App.DC.SyncAll());
            app.OnMain(() => new DataStore().AddShiftAsync(shift));
            app.LogIn();
            WaitFor(app, date.ToString("MM/dd/yy"));
            app.Device.Tap(app.Device.Find(date.ToString("MM/dd/yy")));
            WaitForDashboard(app);
            return shift;
        }

        // The number of the n-th target of a kind ("entry", "picker", "item"...) on the screen, or
        // below the first line that holds the text below.
        public static int Target(AppFixture app, string kind, int n = 0, string below = "")
        {
            var screen = app.Device.Screen();
            var rest = screen.Substring(screen.IndexOf(below, StringComparison.Ordinal));
            return int.Parse(Regex.Matches(rest, @"\[(\d+)\] " + kind)[n].Groups[1].Value);
        }

        // The app's work may outlast the device's wait for idle (every live page's hub handler
        // syncs on each message), so the tests wait for what they expect to see.
        public static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 600 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        // The screen once it shows text.
        public static string WaitFor(AppFixture app, string text) => WaitForMatch(app, Regex.Escape(text));

        // The screen once it matches pattern.
        public static string WaitForMatch(AppFixture app, string pattern)
        {
            string screen = null;
            for (int i = 0; i < 600 && !Regex.IsMatch(screen = app.Device.Screen(), pattern); i++)
                Thread.Sleep(50);
            Assert.True(Regex.IsMatch(screen, pattern), screen);
            return screen;
        }

        // The current page once it is a T (a save or a sync may come before the navigation).
        public static T WaitForPage<T>(AppFixture app) where T : Xamarin.Forms.Page
        {
            for (int i = 0; i < 600 && !(app.Device.CurrentPage is T); i++)
                Thread.Sleep(50);
            return Assert.IsType<T>(app.Device.CurrentPage);
        }

        // The shift's dashboard once its buttons are enabled (they are off while it opens a page).
        public static ShiftDetailPage WaitForDashboard(AppFixture app)
        {
            var page = WaitForPage<ShiftDetailPage>(app);
            WaitFor(() => !app.Device.Screen().Contains("(disabled)"));
            return page;
        }

        // Whether a page's view model has stopped its hub connection once the page is done.
        public static void WaitForHubStopped(object viewModel)
        {
            var hub = (HubConnection)viewModel.GetType().GetField("connection", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewModel);
            WaitFor(() => hub.State == HubConnectionState.Disconnected);
        }

        // Another tablet, connected to the server's hub.
        public static HubConnection OtherTablet(AppFixture app)
        {
            var hub = new HubConnectionBuilder().WithUrl(app.Server.Urls.First() + "/hubs/sync").Build();
            hub.StartAsync().Wait();
            return hub;
        }

        // Another tablet's hub message, then the page's refill of its list: how many times the
        // list was cleared, and whether every change of it ran on the main thread.
        public static (int, bool) Refills<T>(AppFixture app, ObservableCollection<T> list)
        {
            int clears = 0;
            bool onMain = true;
            NotifyCollectionChangedEventHandler changed = (_, e) =>
            {
                onMain &= app.Device.Loop.IsMainThread;
                if (e.Action == NotifyCollectionChangedAction.Reset)
                    Interlocked.Increment(ref clears);
            };
            list.CollectionChanged += changed;
            var hub = OtherTablet(app);
            hub.InvokeAsync("Send", "hi").Wait();
            WaitFor(() => clears > 0);
            app.Device.WaitIdle();
            list.CollectionChanged -= changed;
            hub.DisposeAsync().AsTask().Wait();
            return (clears, onMain);
        }
    }
}
