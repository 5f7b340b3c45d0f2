/*
 * Drives the down time screens through the text-mode device: one test checks a shift's event list,
 * the other adds and then edits an event through the form. Each test opens its own shift with
 * ShiftsForJobs.Open on a date of its own, so events of one test never show in the other's list.
 * The helpers WaitFor and Target read the screen, and Refills inspects the list in the page's view
 * model.
 */
using System;
using System.Linq;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using Xunit;
using static Ellatia.MoldingModule.App.Tests.ShiftsForJobs;

namespace Ellatia.MoldingModule.App.Tests
{
    /// <summary>
    /// In the App collection, so it shares the one booted app and runs one after another with the
    /// other app tests, never beside them.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class DownTimeTests
    {
        readonly AppFixture _app;

        public DownTimeTests(AppFixture app)
        {
            _app = app;
        }

        // J26: the shift's events in event-number order, no other shift's; Add proposes the next
        // number after the highest; the list is read again when it shows again.
        [Fact]
        public void ListsTheShiftsDownTimeEvents()
        {
            var shift = Open(_app, JobCard2, LineItem2, new DateTime(2023, 2, 4));
            var store = new DataStore();
            _app.OnMain(async () =>
            {
                // Stored out of order (3 before 1) and with one event on another shift, so the
                // screen order and the missing "Other shift" line show sorting and filtering by
                // shift.
                await store.AddDownTimeEventItemAsync(new DownTimeEvent { Id = Guid.NewGuid(), ShiftId = shift.Id, EventNumber = 3, PrimaryReason = "Weather" });
                await store.AddDownTimeEventItemAsync(new DownTimeEvent { Id = Guid.NewGuid(), ShiftId = shift.Id, EventNumber = 1, PrimaryReason = "Mechanical" });
                await store.AddDownTimeEventItemAsync(new DownTimeEvent { Id = Guid.NewGuid(), ShiftId = Guid.NewGuid(), EventNumber = 9, PrimaryReason = "Other shift" });
            });
            var device = _app.Device;

            device.Tap(device.Find("Down Time"));
            WaitForPage<DownTimeEventsPage>(_app);
            var screen = WaitFor(_app, "item: 3 |");
            // Compares positions in the screen text: item 1 must come before item 3.
            Assert.True(screen.IndexOf("item: 1 |") < screen.IndexOf("item: 3 |"), screen);
            Assert.DoesNotContain("Other shift", screen);

            device.Tap(device.Find("Add"));
            // The form proposes 4 as its number, one above the highest stored number 3.
            WaitFor(_app, "entry: \"4\"");
            // An event stored while the form is open, as a sync would store it; after Cancel the
            // list must show it, so the list is read again when the page returns.
            _app.OnMain(() => store.AddDownTimeEventItemAsync(new DownTimeEvent { Id = Guid.NewGuid(), ShiftId = shift.Id, EventNumber = 4, PrimaryReason = "Synced meanwhile" }));
            device.Tap(device.Find("Cancel"));
            WaitFor(_app, "item: 4 |");
            // Shown twice, the list is refilled once per hub message, on the main thread.
            Assert.Equal((1, true), Refills(_app, ((DownTimeEventViewModel)device.CurrentPage.BindingContext).DownTimeEvents));
        }

        // J27: an event added with reasons from DownTimeReasons shows in the list, and edited there.
        [Fact]
        public void AddsAndEditsADownTimeEvent()
        {
            var shift = Open(_app, JobCard2, LineItem2, new DateTime(2023, 2, 5));
            var device = _app.Device;
            device.Tap(device.Find("Down Time"));

            device.Tap(device.Find("Add"));
            // The two pickers list the reasons with their indexes; the Pick calls below use them,
            // 0 for Mechanical and 2 for Material Shortage.
            WaitFor(_app, "0 Mechanical | 1 Electrical | 2 Material Shortage | 3 Weather | 4 Safety | 5 Other");
            var form = (AddNewDownTimeViewModel)device.CurrentPage.BindingContext;
            // The first and second time fields become the start and end shown as 08:15 and 09:40
            // in the row.
            device.Set(Target(_app, "time", 0), "08:15");
            device.Set(Target(_app, "time", 1), "09:40");
            device.Pick(Target(_app, "picker", 0), 0);
            device.Pick(Target(_app, "picker", 1), 2);
            device.Type(Target(_app, "entry", 1), "Pump seal leak");
            device.Tap(device.Find("Save"));
            WaitFor(_app, "item: 1 | 08:15 | 09:40 | Mechanical | Material Shortage | Pump seal leak");
            WaitForHubStopped(form);

            // Tapping the row by its comment text picks the event that Edit then opens.
            device.Tap(device.Find("Pump seal leak"));
            device.Tap(device.Find("Edit"));
            device.Set(Target(_app, "time", 1), "10:05");
            device.Type(Target(_app, "entry", 1), "Pump seal replaced");
            device.Tap(device.Find("Save"));
            WaitFor(_app, "item: 1 | 08:15 | 10:05 | Mechanical | Material Shortage | Pump seal replaced");
            // Only one event is stored for the shift, so the edit changed the row in place rather
            // than adding one; the reasons and comment are checked in the database as well as on
            // screen.
            var stored = Assert.Single(_app.OnMain(() => new DataStore().GetDownTimeEventsAsync(shift.Id.ToString())));
            Assert.Equal(("Mechanical", "Material Shortage", "Pump seal replaced"), (stored.PrimaryReason, stored.SecondaryReason, stored.AddtionalComments));
        }
    }
}
