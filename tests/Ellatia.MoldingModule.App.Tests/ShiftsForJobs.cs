using System;
using System.Linq;
using System.Text.RegularExpressions;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    // Shared by the production summary, down-time and materials tests: a new shift picked on the
    // active shifts page, and targets found by their kind.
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
            app.Device.Tap(app.Device.Find(date.ToString("MM/dd/yy")));
            Assert.IsType<ShiftDetailPage>(app.Device.CurrentPage);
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
    }
}
