using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using Microsoft.AspNetCore.SignalR.Client;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    // J03-J10: the shell, settings, active shifts, new shift, shift dashboard and shift lists,
    // and the rules they rest on (duplicate shift, WIP selection, per-shift counts).
    [Collection(AppCollection.Name)]
    public class ShiftJobsTests
    {
        readonly AppFixture _app;
        readonly DataStore _store = new DataStore();

        public ShiftJobsTests(AppFixture app)
        {
            _app = app;
        }

        // J03: back at the login page asks to exit, at the active shifts asks to log out, at the
        // dashboard opens the flyout, which lists "Active Shift" once a shift is picked.
        [Fact]
        public void BackButtonExitsLogsOutOrOpensTheFlyout()
        {
            var device = _app.Device;
            _app.OnMain(() =>
            {
                App.CurrentShift = null;
                return Task.CompletedTask;
            });
            device.Go("//LoginPage");
            device.Back();
            ShiftsForJobs.WaitFor(_app, "Are you Sure you want to exit");
            device.Answer("No");
            ShiftsForJobs.WaitForPage<LoginPage>(_app);

            device.Go("//ActiveShiftsPage");
            Assert.DoesNotContain("Active Shift", device.Menu());
            device.Back();
            device.Back();
            ShiftsForJobs.WaitFor(_app, "Are you Sure you want to log out");
            device.Answer("Yes");
            ShiftsForJobs.WaitForPage<LoginPage>(_app);

            OpenDashboard(AddShift(new DateTime(2031, 2, 3)));
            device.Back();
            Assert.Contains("flyout (menu N):", device.Screen());
            Assert.Contains("Active Shift", device.Menu());
            device.Back();
            ShiftsForJobs.WaitForPage<ShiftDetailPage>(_app);
        }

        // J04: the flyout's Web Portal opens the server address in the browser.
        [Fact]
        public void WebPortalOpensTheServerAddress()
        {
            var device = _app.Device;
            device.Go("//ActiveShiftsPage");
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                device.Menu(device.FindMenu("Web Portal"));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Contains("[browser] " + new Uri(DataConnection.host), output.ToString());
        }

        // J05: only the answer "reset" empties the local tables; the sync then fills them again.
        [Fact]
        public void ResetNeedsTheWordResetThenSyncsEverythingDown()
        {
            var device = _app.Device;
            var localOnly = new Shift { Id = Guid.NewGuid(), Action = "Inbound", Date = new DateTime(2031, 1, 1), isActive = false, isDirty = false };
            _app.OnMain(() => App.Database.getDatabase().InsertAsync(localOnly));
            device.Go("//SettingsPage");

            device.Tap(device.Find("Reset Mobile Database"));
            device.Answer("yes");
            Assert.NotNull(_app.OnMain(() => _store.GetShiftAsync(localOnly.Id.ToString())));

            device.Tap(device.Find("Reset Mobile Database"));
            device.Answer("reset");
            ShiftsForJobs.WaitFor(_app, "Mobile Database Reset Complete");
            device.Answer("OK");
            Assert.Null(_app.OnMain(() => _store.GetShiftAsync(localOnly.Id.ToString())));
            Assert.NotNull(_app.OnMain(() => _store.GetShiftAsync("50000000-0000-0000-0000-000000000001")));
            Assert.Contains(_app.OnMain(() => _store.GetUsersAsync()), u => u.Pin == "1111");

            // Job cards, statuses and system variables come with the full sync, as at every start.
            _app.OnMain(() => App.DC.SyncAll());
        }

        // J06: pull to refresh brings a shift that another tablet put on the server; picking it
        // opens its dashboard, also while another shift's page is still pushed on the dashboard.
        [Fact]
        public void PullToRefreshBringsShiftsAndPickingOneOpensItsDashboard()
        {
            var device = _app.Device;
            OpenDashboard(AddShift(new DateTime(2031, 4, 5)));
            device.Go("AllShiftDataPage");
            device.Go("//ActiveShiftsPage");

            // A refresh whose sync fails says so.
            var lineItems = DataConnection.JobCardLineItemsUrl;
            DataConnection.JobCardLineItemsUrl = DataConnection.host + "/sync/missing";
            try
            {
                device.Refresh(device.Find("refresh"));
                ShiftsForJobs.WaitFor(_app, "*** ALERT \"Error\"");
                device.Answer("OK");
            }
            finally
            {
                DataConnection.JobCardLineItemsUrl = lineItems;
            }

            var id = Guid.NewGuid();
            var no = "JS-" + id.ToString("N").Substring(0, 6);
            _app.Store.Put("Shifts", new JsonObject
            {
                ["Id"] = id.ToString(),
                ["Action"] = "Inbound",
                ["ShiftDayNight"] = "Night",
                ["Date"] = "2031-04-06T00:00:00",
                ["JobCardId"] = "10000000-0000-0000-0000-000000000002",
                ["JobCardNo"] = no,
                ["JobCardLineItemId"] = "20000000-0000-0000-0000-000000000003",
                ["isActive"] = true
            });
            Assert.DoesNotContain(no, device.Screen());
            device.Refresh(device.Find("refresh"));
            ShiftsForJobs.WaitFor(_app, no);

            device.Tap(device.Find(no));
            var page = ShiftsForJobs.WaitForDashboard(_app);
            Assert.Equal(id.ToString(), ((ShiftDetailViewModel)page.BindingContext).ShiftId);
            ShiftsForJobs.WaitFor(_app, "Riverbend Gas");
        }

        // J07: Add New Shift -> Sync with Server -> job card -> line item -> new inbound shift ->
        // Save lists it among the active shifts and puts it on the server before the hub tells the
        // other tablets; the same shift again is refused, the day shift of the same date is not.
        [Fact]
        public async Task NewShiftIsSavedOnceAndListed()
        {
            var device = _app.Device;
            var (no, lineItemId) = ServerJobCard("Violet");
            var onServerWhenHeard = new System.Collections.Generic.List<bool>();
            var otherTablet = ShiftsForJobs.OtherTablet(_app);
            otherTablet.On<string, string>("ReceiveMessage", (_, __) =>
            {
                lock (onServerWhenHeard)
                    onServerWhenHeard.Add(_app.Store.All("Shifts").Any(s => (string)s["JobCardLineItemId"] == lineItemId.ToString()));
            });
            device.Go("//ActiveShiftsPage");
            device.Tap(device.Find("Add New Shift"));
            device.Tap(device.Find("Sync with Server"));
            ShiftsForJobs.WaitFor(_app, no);
            device.Tap(device.Find(no));
            device.Tap(device.Find("Violet"));
            var newShift = (NewInboundShiftViewModel)ShiftsForJobs.WaitForPage<NewInboundShiftPage>(_app).BindingContext;
            ShiftsForJobs.WaitFor(() => newShift.IsConnected);
            device.Tap(device.Find("Night"));
            device.Tap(device.Find("Save"));
            ShiftsForJobs.WaitForPage<ActiveShiftsPage>(_app);
            ShiftsForJobs.WaitFor(_app, no + " | Night");
            ShiftsForJobs.WaitFor(() => onServerWhenHeard.Count > 0);
            Assert.True(onServerWhenHeard[0]);
            await otherTablet.DisposeAsync();

            device.Tap(device.Find("Add New Shift"));
            device.Tap(device.Find(no));
            device.Tap(device.Find("Violet"));
            device.Tap(device.Find("Night"));
            device.Tap(device.Find("Save"));
            ShiftsForJobs.WaitFor(_app, "this shift already exists");
            device.Answer("OK");
            device.Tap(device.Find("Day"));
            device.Tap(device.Find("Save"));
            ShiftsForJobs.WaitForPage<ActiveShiftsPage>(_app);

            var shifts = _app.OnMain(() => _store.GetShiftsAsync(lineItemId.ToString()));
            Assert.Equal(new[] { "Day", "Night" }, shifts.Select(s => s.ShiftDayNight).OrderBy(s => s));
            Assert.All(shifts, s => Assert.Equal(DateTime.Today, s.Date));
        }

        // J08: the dashboard counts the shift's rows, offers the WIP of another shift of the job
        // card and moves it in once confirmed; Refresh recounts, also after a trip through the
        // molding board (its Ready comes back with ../AddMoldItemPage?ShiftId=...).
        [Fact]
        public void DashboardCountsRowsAndMovesWipIn()
        {
            var device = _app.Device;
            var day = new DateTime(2031, 3, 4);
            var shift = AddShift(day);
            var wip = Row(Guid.NewGuid(), shift.JobCardId, 41.5m, day.AddHours(-12));
            var mine = Row(shift.Id, shift.JobCardId, 38.25m, day.AddHours(9), null, day.AddHours(10));
            _app.OnMain(async () =>
            {
                await _store.AddMoldItemAsync(wip);
                await _store.AddMoldItemAsync(mine);
            });

            OpenDashboard(shift);
            var vm = (ShiftDetailViewModel)device.CurrentPage.BindingContext;
            Assert.Equal((1, 38.25m, 1, 38.25m, 1), (vm.InboundCount, vm.InboundFootage, vm.MoldingCount, vm.MoldingFootage, vm.Wipcnt));

            device.Tap(device.Find("Move WIP"));
            device.Answer("yes");
            device.Answer("yes");
            Assert.DoesNotContain("Move WIP", ShiftsForJobs.WaitFor(_app, "Pipes in WIP from other shifts: 0"));
            Assert.Equal(shift.Id, _app.OnMain(() => _store.GetMoldItemAsync(wip.Id.ToString())).ShiftId);

            device.Tap(device.Find("Molding"));
            device.Tap(device.Find("Start Mold"));
            device.Tap(device.Find("Ready"));
            device.Back();
            device.Back();
            device.Tap(device.Find("Refresh"));
            ShiftsForJobs.WaitFor(() => vm.InboundCount == 2);
            Assert.Equal(0, vm.Wipcnt);
            Assert.Contains("Pipes in WIP from other shifts: 0", device.Screen());
        }

        // J09: the inbound and molding shift lists of a line item; their Add New Shift opens the
        // new inbound / new molding shift page, which saves.
        [Fact]
        public void ShiftListsOfALineItemAddShifts()
        {
            var device = _app.Device;
            var (no, lineItemId) = ServerJobCard("Amber");
            device.Go("//ActiveShiftsPage");
            device.Refresh(device.Find("refresh"));

            device.Go($"InboundListPage?LineItemId={lineItemId}");
            ShiftsForJobs.WaitFor(_app, "There are no shift recorded yet");
            device.Tap(device.Find("Add New Shift"));
            ShiftsForJobs.WaitForPage<NewInboundShiftPage>(_app);
            device.Tap(device.Find("Day"));
            device.Tap(device.Find("Save"));
            ShiftsForJobs.WaitFor(_app, no + " | Day");

            device.Go($"MoldingListPage?LineItemId={lineItemId}");
            device.Tap(device.Find("Add New Shift"));
            ShiftsForJobs.WaitForPage<NewMoldShiftPage>(_app);
            device.Tap(device.Find("Night"));
            device.Tap(device.Find("Save"));
            ShiftsForJobs.WaitForPage<MoldingListPage>(_app);
            ShiftsForJobs.WaitFor(_app, "| Night");

            var shifts = _app.OnMain(() => _store.GetShiftsAsync(lineItemId.ToString()));
            Assert.Equal(new[] { "Inbound Day", "Molding Night" }, shifts.Select(s => s.Action + " " + s.ShiftDayNight).OrderBy(s => s));
            Assert.All(shifts, s => Assert.Equal(no, s.JobCardNo));
        }

        // J10: AllShiftDataPage lists the rows of the picked shift; Header Info opens the header.
        [Fact]
        public void AllShiftDataListsTheShiftsRows()
        {
            var device = _app.Device;
            var shift = AddShift(new DateTime(2031, 6, 7));
            var row = Row(shift.Id, shift.JobCardId, 40m, new DateTime(2031, 6, 7, 9, 0, 0));
            row.PipeNo = "P-" + row.Id.ToString("N").Substring(0, 6);
            _app.OnMain(() => _store.AddMoldItemAsync(row));
            OpenDashboard(shift);

            device.Go("AllShiftDataPage");
            ShiftsForJobs.WaitForPage<AllShiftDataPage>(_app);
            ShiftsForJobs.WaitFor(_app, row.PipeNo);
            device.Tap(device.Find("Header Info"));
            ShiftsForJobs.WaitForPage<UpdateInspectionHeaderPage>(_app);
            device.Back();
            // Shown twice, the grid is refilled once per hub message, on the main thread.
            var rows = ((AllShiftDataViewModel)ShiftsForJobs.WaitForPage<AllShiftDataPage>(_app).BindingContext).InboundLineItems;
            Assert.Equal((1, true), ShiftsForJobs.Refills(_app, rows));
            device.Back();
            ShiftsForJobs.WaitForPage<ShiftDetailPage>(_app);
        }

        // The dashboard's counts: the inbound count takes the shift's rows; the footages and the
        // molding and outbound counts take the job card's rows stamped on the shift's day.
        [Fact]
        public void PerShiftCountsTakeTheJobCardsRowsOfTheShiftsDay()
        {
            var day = new DateTime(2031, 5, 6);
            var shift = AddShift(day);
            var other = Guid.NewGuid();
            var ok = new StatusOfPipe { Id = Guid.NewGuid(), Accepted = true };
            var bad = new StatusOfPipe { Id = Guid.NewGuid(), Accepted = false };
            var a = Row(shift.Id, shift.JobCardId, 10m, day.AddHours(12), ok, day.AddHours(13));
            a.OutboundCreatedOn = new DateTimeOffset(day.AddHours(14));
            var b = Row(other, shift.JobCardId, 20m, day.AddHours(8), bad);
            var c = Row(shift.Id, shift.JobCardId, 40m, day.AddHours(-12), ok, day.AddHours(36));
            c.OutboundCreatedOn = new DateTimeOffset(day.AddHours(36));
            var x = Row(other, Guid.NewGuid(), 80m, day.AddHours(12), ok, day.AddHours(12));
            x.OutboundCreatedOn = new DateTimeOffset(day.AddHours(12));
            _app.OnMain(async () =>
            {
                await App.Database.getDatabase().InsertAllAsync(new[] { ok, bad });
                foreach (var row in new[] { a, b, c, x })
                    await _store.AddMoldItemAsync(row);
            });

            var id = shift.Id.ToString();
            Assert.Equal(2, _app.OnMain(() => _store.GetInboundCountPerShift(id)));
            Assert.Equal(30m, _app.OnMain(() => _store.GetInboundFootagePerShift(id)));
            Assert.Equal(10m, _app.OnMain(() => _store.GetInboundFootageAcceptedPerShift(id)));
            Assert.Equal(20m, _app.OnMain(() => _store.GetInboundFootageRejectedPerShift(id)));
            Assert.Equal(1, _app.OnMain(() => _store.GetMoldingCountPerShift(id)));
            Assert.Equal(10m, _app.OnMain(() => _store.GetMoldingFootagePerShift(id)));
            Assert.Equal(1, _app.OnMain(() => _store.GetOutboundCountPerShift(id)));
            Assert.Equal(10m, _app.OnMain(() => _store.GetOutboundFootagePerShift(id)));
        }

        // WIP offered to a shift: the job card's rows of other shifts that are neither rejected
        // at inspection nor decided at outbound.
        [Fact]
        public void WipIsTheJobCardsOpenRowsOfOtherShifts()
        {
            var shift = AddShift(new DateTime(2031, 7, 8));
            var other = Guid.NewGuid();
            var ok = new StatusOfPipe { Id = Guid.NewGuid(), Accepted = true };
            var bad = new StatusOfPipe { Id = Guid.NewGuid(), Accepted = false };
            var noStatus = Row(other, shift.JobCardId, 1m, DateTime.Now);
            var accepted = Row(other, shift.JobCardId, 1m, DateTime.Now, ok);
            var rejected = Row(other, shift.JobCardId, 1m, DateTime.Now, bad);
            var thisShift = Row(shift.Id, shift.JobCardId, 1m, DateTime.Now);
            var shipped = Row(other, shift.JobCardId, 1m, DateTime.Now);
            shipped.OutboundCreatedOn = DateTimeOffset.Now;
            shipped.IsAccepted = true;
            var atOutbound = Row(other, shift.JobCardId, 1m, DateTime.Now);
            atOutbound.OutboundCreatedOn = DateTimeOffset.Now;
            var otherJobCard = Row(other, Guid.NewGuid(), 1m, DateTime.Now);
            _app.OnMain(async () =>
            {
                await App.Database.getDatabase().InsertAllAsync(new[] { ok, bad });
                foreach (var row in new[] { noStatus, accepted, rejected, thisShift, shipped, atOutbound, otherJobCard })
                    await _store.AddMoldItemAsync(row);
            });

            var wip = _app.OnMain(() => _store.GetRealWIP(shift.JobCardId.ToString(), shift.Id.ToString()));
            Assert.Equal(new[] { noStatus.Id, accepted.Id, atOutbound.Id }.OrderBy(i => i), wip.Select(m => m.Id).OrderBy(i => i));
        }

        // A shift of a job card of its own (its line item kept locally), so that no other test's
        // rows count in it.
        Shift AddShift(DateTime date)
        {
            var lineItem = new JobcardLineItem { Id = Guid.NewGuid(), JobCardId = Guid.NewGuid(), LineItem = 1, PipeODId = "10.750", PipeWTId = "0.365", Color = "Orange" };
            var shift = new Shift
            {
                Id = Guid.NewGuid(),
                Action = "Inbound",
                ShiftDayNight = "Day",
                Date = date,
                JobCardId = lineItem.JobCardId,
                JobCardNo = "JT-" + lineItem.JobCardId.ToString("N").Substring(0, 6),
                JobCardLineItemId = lineItem.Id
            };
            _app.OnMain(async () =>
            {
                await App.Database.getDatabase().InsertAsync(lineItem);
                await App.Database.getDatabase().InsertAsync(shift);
            });
            return shift;
        }

        // A received pipe of the job card with its manifest pipe.
        MoldTally Row(Guid shiftId, Guid jobCardId, decimal length, DateTime createdOn, StatusOfPipe status = null, DateTime? startInjection = null)
        {
            var pipe = new Pipe { Id = Guid.NewGuid(), JobCardId = jobCardId, CurrentLength = length };
            _app.OnMain(() => App.Database.getDatabase().InsertAsync(pipe));
            return new MoldTally
            {
                Id = Guid.NewGuid(),
                ShiftId = shiftId,
                JobCardId = jobCardId,
                PipeId = pipe.Id,
                CreatedOn = new DateTimeOffset(createdOn),
                StatusOfPipeId = status?.Id.ToString(),
                StatusCreatedOn = status == null ? (DateTimeOffset?)null : new DateTimeOffset(createdOn),
                StartInjection = startInjection.HasValue ? new DateTimeOffset(startInjection.Value) : (DateTimeOffset?)null
            };
        }

        // A job card with one line item on the server, as the office adds them.
        (string, Guid) ServerJobCard(string color)
        {
            var id = Guid.NewGuid();
            var lineItemId = Guid.NewGuid();
            var no = "JC-" + id.ToString("N").Substring(0, 6);
            _app.Store.Put("Jobcards", new JsonObject { ["Id"] = id.ToString(), ["JobCardNo"] = no, ["Customer"] = "Test Customer" });
            _app.Store.Put("JobcardLineItems", new JsonObject
            {
                ["Id"] = lineItemId.ToString(),
                ["LineItem"] = 1,
                ["JobCardId"] = id.ToString(),
                ["PipeODId"] = "20.000",
                ["PipeWTId"] = "0.500",
                ["PipeGradeId"] = "X65",
                ["Color"] = color
            });
            return (no, lineItemId);
        }

        // Picks the shift on the active shifts, as the user does.
        void OpenDashboard(Shift shift)
        {
            var device = _app.Device;
            device.Go("//ActiveShiftsPage");
            device.Refresh(device.Find("refresh"));
            ShiftsForJobs.WaitFor(_app, shift.JobCardNo);
            device.Tap(device.Find(shift.JobCardNo));
            ShiftsForJobs.WaitForDashboard(_app);
        }
    }
}
