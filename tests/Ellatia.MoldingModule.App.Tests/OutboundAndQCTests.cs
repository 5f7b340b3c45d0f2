using System;
using System.Collections.Generic;
using System.Linq;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.Views;
using Xamarin.Forms;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    // J20–J24: the outbound list and the outbound inspection of a pipe, the QC report list, the
    // pipe-processing QC report, and its review and signature.
    [Collection(AppCollection.Name)]
    public class OutboundAndQCTests
    {
        readonly AppFixture _app;
        readonly DataStore _store = new DataStore();

        public OutboundAndQCTests(AppFixture app)
        {
            _app = app;
        }

        // A job card of its own (one line item, its manifest pipes and a shift), with a MoldTally
        // row per pipe as the inbound page makes it; the first `molded` of them are molded.
        // The QC list shows every tally of a job card, so no other test's pipes show up. Then
        // logs in, which lands on the active shifts.
        (Shift shift, List<MoldTally> tallies) NewShift(string prefix, int pipes, int molded)
        {
            var jobCard = new Jobcard { Id = Guid.NewGuid(), JobCardNo = "JC-" + prefix, Customer = "Test Customer" };
            var line = new JobcardLineItem { Id = Guid.NewGuid(), JobCardId = jobCard.Id, LineItem = 1, PipeODId = "12.750", PipeWTId = "0.375", Color = "Red" };
            var shift = new Shift { Id = Guid.NewGuid(), Action = "Inbound", ShiftDayNight = "Day", Date = DateTime.Today, JobCardId = jobCard.Id, JobCardNo = jobCard.JobCardNo, JobCardLineItemId = line.Id, isActive = true, isDirty = true };
            var tallies = new List<MoldTally>();
            _app.OnMain(async () =>
            {
                var db = App.Database.getDatabase();
                await db.InsertAsync(jobCard);
                await db.InsertAsync(line);
                await _store.AddShiftAsync(shift);
                for (int i = 1; i <= pipes; i++)
                {
                    var pipe = new Pipe { Id = Guid.NewGuid(), JobCardId = jobCard.Id, PipeNo = prefix + "-" + i, PipeODId = "12.750", PipeWTId = "0.375", PipeGradeId = "X52", ColorBand = "Red", Heat = "H1", CurrentLength = 40, MinCoatingThickness = 10, MaxCoatingThickness = 14 };
                    await db.InsertAsync(pipe);
                    var tally = new MoldTally
                    {
                        Id = Guid.NewGuid(), isDirty = true, CreatedBy = App.UserId, CreatedOn = DateTime.Now.AddMinutes(i),
                        PipeNo = pipe.PipeNo, PipeId = pipe.Id, ShiftId = shift.Id, JobCardId = jobCard.Id, JobCardLineItemId = line.Id,
                        ProdNo = "ODY" + i, ProdSeriesNo = i,
                        MoldingCreatedOn = i <= molded ? DateTime.Now.AddMinutes(i) : (DateTimeOffset?)null
                    };
                    await _store.AddMoldItemAsync(tally);
                    tallies.Add(tally);
                }
            });
            _app.LogIn();
            return (shift, tallies);
        }

        // Picks the shift on the active shifts, then one of its area buttons.
        void Open(Shift shift, string button)
        {
            var device = _app.Device;
            Leave();
            WaitFor(shift.JobCardNo + " |");
            device.Tap(device.Find(shift.JobCardNo + " |"));
            ShiftsForJobs.WaitForDashboard(_app);
            device.Tap(device.Find(button));
        }

        // Goes to the active shifts and takes off the pages pushed on the shift's section: Shell
        // keeps them when the app goes elsewhere and shows them again when a shift is picked.
        void Leave()
        {
            _app.Device.Go("//ActiveShiftsPage");
            _app.OnMain(() => Shell.Current.Items.SelectMany(i => i.Items).First(s => s.Items.Any(c => c.Route == "ShiftDetailPage")).Navigation.PopToRootAsync(false));
        }

        // The screen once it shows `text` (the app loads some values from SQLite off the main loop).
        string WaitFor(string text) => ShiftsForJobs.WaitFor(_app, text);

        // Answers the dialog once it is open: the report's Save syncs before it asks.
        void Answer(string text)
        {
            WaitFor("*** ALERT");
            _app.Device.Answer(text);
        }

        // The report's Save syncs and offers the review only once the hub is connected (the badge).
        void WaitForHub() => WaitFor("cloud_sync");

        // The pipe's row once the list shows it.
        int Row(string pipeNo)
        {
            WaitFor(pipeNo + " |");
            return _app.Device.Find(pipeNo + " |");
        }

        static string Line(string screen, string text) => screen.Split('\n').First(l => l.Contains(text));

        // The n-th thing on the screen whose text contains text (Find gives the first).
        int Nth(string text, int n)
        {
            _app.Device.Screen();
            return _app.Device.Targets.Where(t => t.Text.Contains(text)).ElementAt(n - 1).Number;
        }

        MoldTally Tally(Guid id) => _app.OnMain(() => _store.GetMoldItemAsync(id.ToString()));

        // J20: the switch shows the molded pipes whose status is accepted (or none), or every
        // pipe inbounded on the shift.
        [Fact]
        public void OutboundListShowsMoldedOrInboundedPipes()
        {
            var (shift, tallies) = NewShift("T20", 3, 2);
            var rejected = _app.OnMain(() => App.Database.getDatabase().Table<StatusOfPipe>().FirstAsync(s => !s.Accepted));
            tallies[1].StatusOfPipeId = rejected.Id.ToString();
            _app.OnMain(() => _store.AddMoldItemAsync(tallies[1]));
            var device = _app.Device;

            Open(shift, "Outbound");
            var molded = WaitFor("T20-1 |");
            Assert.Contains("switch: on", molded);
            Assert.DoesNotContain("T20-2 |", molded);
            Assert.DoesNotContain("T20-3 |", molded);

            device.Set(device.Find("switch"), "off");
            var inbounded = WaitFor("T20-3 |");
            Assert.Contains("T20-1 |", inbounded);
            Assert.Contains("T20-2 |", inbounded);
            Leave();
        }

        // J21: measurements, Continue, maintenance, Continue, the two required photos, Accept:
        // the pipe's outbound result reaches the server, and the pipe shows it when opened again.
        [Fact]
        public void OutboundInspectionOfAPipeReachesTheServer()
        {
            var (shift, tallies) = NewShift("T21", 1, 1);
            var device = _app.Device;
            Open(shift, "Outbound");
            device.Tap(Row("T21-1"));
            ShiftsForJobs.WaitForPage<UpdateOutboundItemPage>(_app);

            device.Type(Nth("entry", 1), "30");
            device.Tap(device.Find("Continue"));
            WaitFor("== Maintenance ==");
            device.Tap(Nth("Yes", 1));
            device.Tap(Nth("Yes", 2));
            device.Pick(device.Find("picker"), 2);
            device.Tap(device.Find("Continue"));
            WaitFor("== Photos ==");
            device.Tap(device.Find("Pipe Outbound Photo"));
            device.Tap(device.Find("Pipe Stencil Photo"));
            device.Tap(device.Find("Accept"));

            ShiftsForJobs.WaitForPage<OutboundDetailPage>(_app);
            var row = _app.Store.Find("MoldTally", tallies[0].Id.ToString());
            Assert.True((bool)row["IsAccepted"]);
            Assert.Equal(30m, (decimal)row["ChamberAngleNorth"]);
            Assert.True((bool)row["IsMaintenanceRequired"]);
            Assert.True((bool)row["IsRepaired"]);

            device.Tap(Row("T21-1"));
            device.Tab(device.Find("tab: Maintenance"));
            var maintenance = WaitFor("OD Repair");
            Assert.Equal(2, maintenance.Split('\n').Count(l => l.Contains("button: [Yes]")));
            Leave();
        }

        // J21 rules: On Hold wants a remark, Accept and Reject want both required photos; a pipe
        // on hold may still be accepted or rejected; a rejected one can only be rejected again.
        [Fact]
        public void OutboundAcceptRejectAndHoldRules()
        {
            var (shift, tallies) = NewShift("T21R", 1, 1);
            var device = _app.Device;
            Open(shift, "Outbound");
            device.Tap(Row("T21R-1"));
            device.Tab(device.Find("tab: Photos"));

            device.Tap(device.Find("On Hold"));
            WaitFor("You must enter a remark");
            Answer("OK");
            device.Tap(device.Find("Reject"));
            WaitFor("are rquired");
            Answer("OK");
            Assert.Null(Tally(tallies[0].Id).IsAccepted);
            Assert.Null(Tally(tallies[0].Id).OnHold);

            device.Type(device.Find("editor"), "Bubble at the north end");
            device.Tap(device.Find("On Hold"));
            ShiftsForJobs.WaitForPage<OutboundDetailPage>(_app);
            Assert.True(Tally(tallies[0].Id).OnHold);

            device.Tap(Row("T21R-1"));
            device.Tab(device.Find("tab: Photos"));
            var held = WaitFor("Bubble at the north end");
            Assert.Contains("button: Accept", held);
            Assert.Contains("button: Reject", held);
            Assert.Contains("button: On Hold", held);
            device.Tap(device.Find("Pipe Outbound Photo"));
            device.Tap(device.Find("Pipe Stencil Photo"));
            device.Tap(device.Find("Reject"));
            ShiftsForJobs.WaitForPage<OutboundDetailPage>(_app);
            Assert.False(Tally(tallies[0].Id).IsAccepted);
            Assert.False(Tally(tallies[0].Id).OnHold);

            device.Tap(Row("T21R-1"));
            device.Tab(device.Find("tab: Photos"));
            var rejected = WaitFor("Pipe Stencil Photo\n");
            Assert.Contains("button: Reject", rejected);
            Assert.DoesNotContain("button: Accept", rejected);
            Assert.DoesNotContain("button: On Hold", rejected);
            Leave();
        }

        // J23: a new report through Temperature, Inspection (with an anchor-profile photo) and
        // Status, then opened again from the QC list with its values.
        [Fact]
        public void NewQcReportThroughItsTabsAndReopenedWithItsValues()
        {
            var (shift, tallies) = NewShift("T23", 1, 1);
            var device = _app.Device;
            Open(shift, "QC Report");
            device.Tap(Row("T23-1"));
            ShiftsForJobs.WaitForPage<AddRPTProccessingPage>(_app);
            WaitForHub();

            device.Type(device.Find("entry: \"\""), "45");
            device.Tap(device.Find("Save"));
            Answer("No");
            device.Tab(device.Find("tab: Inspection"));
            device.Type(Nth("entry", 6), "3");
            device.Type(Nth("entry", 16), "1.1");
            device.Type(Nth("entry", 20), "2.2");
            device.Tap(device.Find("Anchor Profile Photo"));
            device.Tap(device.Find("Save Repairs"));
            WaitFor("tab: Status (selected)");
            device.Type(device.Find("editor"), "Good pipe");
            device.Tap(device.Find("Save"));
            Answer("No");
            device.Tap(device.Find("Complete"));
            ShiftsForJobs.WaitForPage<ReportDetailPage>(_app);

            device.Tap(Row("T23-1"));
            var temperature = WaitFor("Size 12.750");
            Assert.Contains("entry: \"45\"", temperature);
            Assert.Contains("Thickness 10-14", temperature);
            device.Tab(device.Find("tab: Inspection"));
            WaitFor("Anchor (Report) 1");
            Assert.Contains("\"3\"", device.Targets[Nth("entry", 6) - 1].Text);
            Assert.Contains("\"1.1\"", device.Targets[Nth("entry", 16) - 1].Text);
            Assert.Contains("\"2.2\"", device.Targets[Nth("entry", 20) - 1].Text);
            device.Tab(device.Find("tab: Status"));
            WaitFor("editor: \"Good pipe\"");
            Leave();
        }

        // J23: Save Repairs on a report never saved before stores the report with the repair
        // fields and goes on to Status; Complete likewise stores the status comment.
        [Fact]
        public void SaveRepairsAndCompleteStoreANewReport()
        {
            var (shift, tallies) = NewShift("T23S", 1, 1);
            var device = _app.Device;
            var errors = device.Errors.Count;
            Open(shift, "QC Report");
            device.Tap(Row("T23S-1"));
            ShiftsForJobs.WaitForPage<AddRPTProccessingPage>(_app);
            WaitForHub();
            device.Tab(device.Find("tab: Inspection"));
            device.Type(ShiftsForJobs.Target(_app, "entry", 0, "Repair Status"), "Patched");
            device.Tap(device.Find("Save Repairs"));
            WaitFor("tab: Status (selected)");
            device.Type(device.Find("editor"), "Ready");
            device.Tap(device.Find("Complete"));
            ShiftsForJobs.WaitForPage<ReportDetailPage>(_app);

            var tally = tallies[0].Id;
            var stored = _app.OnMain(() => App.Database.getDatabase().Table<RPTProcessingQC>().FirstAsync(r => r.MoldTallyId == tally));
            Assert.Equal(("Patched", "Ready"), (stored.RepairStatus, stored.Comments));
            Assert.Equal(errors, device.Errors.Count);
            Leave();
        }

        // J24: Save, review the report's PDF from the server, sign, submit: the signature reaches
        // the server, the QC report ends there, and the app goes back to the active shifts.
        [Fact]
        public void ReviewSignAndSubmitEndsTheQcReport()
        {
            var (shift, tallies) = NewShift("T24", 1, 1);
            var device = _app.Device;
            Open(shift, "QC Report");
            device.Tap(Row("T24-1"));
            WaitForHub();
            device.Type(device.Find("entry: \"\""), "45");
            device.Tap(device.Find("Save"));
            Answer("Yes");

            ShiftsForJobs.WaitForPage<ReviewAndSignQCReport>(_app);
            WaitFor("QC Pipe Processing Report: PDF");
            device.Tab(device.Find("tab: Complete"));
            device.Type(device.Find("Please Type Your Name"), "Ana Ortiz");
            device.Tap(device.Find("Sign here"));
            // A submit whose EndQC request fails says so and stays.
            var endQc = DataConnection.EndQCUrl;
            DataConnection.EndQCUrl = DataConnection.host + "/sync/missing";
            try
            {
                device.Tap(device.Find("Submit"));
                Answer("Yes");
                WaitFor("*** ALERT \"Error\"");
                Answer("OK");
            }
            finally
            {
                DataConnection.EndQCUrl = endQc;
            }
            ShiftsForJobs.WaitForPage<ReviewAndSignQCReport>(_app);
            device.Tap(device.Find("Submit"));
            Answer("Yes");
            Answer("Yes");

            ShiftsForJobs.WaitForPage<ActiveShiftsPage>(_app);
            var pipeId = tallies[0].PipeId;
            var report = _app.OnMain(() => App.Database.getDatabase().Table<RPTProcessingQC>().FirstAsync(r => r.PipeId == pipeId));
            var row = _app.Store.Find("RPTProcessingQCs", report.Id.ToString());
            Assert.Equal("Ana Ortiz", (string)row["TechName"]);
            Assert.NotNull(row["TechSignature"]);
            Assert.NotNull(_app.Store.Find("EndedQCs", report.Id.ToString()));
            Leave();
        }

        // J22: the QC list opens without an error, holds every pipe of the shift's job card, 50 to
        // a page by production number, with the report date where a report exists.
        [Fact]
        public void QcListIsPagedAndShowsReportDates()
        {
            var (shift, tallies) = NewShift("T22", 55, 0);
            var report = new RPTProcessingQC { Id = Guid.NewGuid(), JobCardId = shift.JobCardId, ShiftId = shift.Id, MoldTallyId = tallies[2].Id, PipeId = tallies[2].PipeId, Date = new DateTime(2026, 3, 4) };
            _app.OnMain(() => _store.AddRPTProcessingQCAsync(report));
            var device = _app.Device;
            var errors = device.Errors.Count;

            Open(shift, "QC Report");
            var first = WaitFor("T22-50 |");
            Assert.Equal(errors, device.Errors.Count);
            Assert.Equal(50, first.Split('\n').Count(l => l.Contains("item: ")));
            Assert.DoesNotContain("T22-51 |", first);
            Assert.EndsWith("| 03/04/2026", Line(first, "T22-3 |"));
            Assert.DoesNotContain("03/04/2026", Line(first, "T22-4 |"));

            device.Type(device.Find("entry: \"1\""), "2");
            var second = WaitFor("T22-55 |");
            Assert.Equal(5, second.Split('\n').Count(l => l.Contains("item: ")));
            Assert.Contains("item: 51 |", second);
            Leave();
        }

        // The QC list joins the job card's tallies, of every shift, to their reports by pipe.
        [Fact]
        public void RptListJoinsTheJobCardsTalliesToTheirReports()
        {
            var (shift, tallies) = NewShift("T22J", 2, 0);
            var (other, otherTallies) = NewShift("T22K", 1, 0);
            var laterShift = new Shift { Id = Guid.NewGuid(), JobCardId = shift.JobCardId, JobCardLineItemId = shift.JobCardLineItemId };
            var later = new MoldTally { Id = Guid.NewGuid(), ShiftId = laterShift.Id, JobCardId = shift.JobCardId, PipeId = Guid.NewGuid() };
            var report = new RPTProcessingQC { Id = Guid.NewGuid(), JobCardId = shift.JobCardId, PipeId = tallies[1].PipeId };
            var otherReport = new RPTProcessingQC { Id = Guid.NewGuid(), JobCardId = other.JobCardId, PipeId = otherTallies[0].PipeId };
            _app.OnMain(async () =>
            {
                await _store.AddShiftAsync(laterShift);
                await _store.AddMoldItemAsync(later);
                await _store.AddRPTProcessingQCAsync(report);
                await _store.AddRPTProcessingQCAsync(otherReport);
            });

            var rows = _app.OnMain(() => _store.GetRPTMoldTallyViewModelAsync(shift.Id.ToString())).ToList();

            Assert.Equal(new[] { tallies[0].Id, tallies[1].Id, later.Id }.OrderBy(i => i), rows.Select(r => r.MoldTally.Id).OrderBy(i => i));
            Assert.Null(rows.Single(r => r.MoldTally.Id == tallies[0].Id).RPTProcessingQC);
            Assert.Equal(report.Id, rows.Single(r => r.MoldTally.Id == tallies[1].Id).RPTProcessingQC.Id);
            Assert.Null(rows.Single(r => r.MoldTally.Id == later.Id).RPTProcessingQC);
        }

        // Both lists load again whenever they are shown again, here after the flyout went to the
        // active shifts and back to the active shift while another tablet's results came down:
        // the outbound result and the report show, and the pipe's report opens as that report.
        [Fact]
        public void ListsLoadAgainWhenShownAgain()
        {
            var (shift, tallies) = NewShift("T2X", 1, 1);
            var device = _app.Device;
            Open(shift, "Outbound");
            Assert.Contains("| - |", Line(WaitFor("T2X-1 |"), "T2X-1 |"));
            device.Go("//ActiveShiftsPage");
            tallies[0].IsAccepted = true;
            _app.OnMain(() => _store.AddMoldItemAsync(tallies[0]));
            device.Menu(device.FindMenu("Active Shift"));
            ShiftsForJobs.WaitForPage<OutboundDetailPage>(_app);
            Assert.Contains("| Accepted |", Line(WaitFor("| Accepted |"), "T2X-1 |"));

            Open(shift, "QC Report");
            Assert.DoesNotContain("03/04/2026", Line(WaitFor("T2X-1 |"), "T2X-1 |"));
            device.Go("//ActiveShiftsPage");
            var report = new RPTProcessingQC { Id = Guid.NewGuid(), JobCardId = shift.JobCardId, JobCardLineItemId = shift.JobCardLineItemId, ShiftId = shift.Id, MoldTallyId = tallies[0].Id, PipeId = tallies[0].PipeId, Date = new DateTime(2026, 3, 4), RHPercent = 45 };
            _app.OnMain(() => _store.AddRPTProcessingQCAsync(report));
            device.Menu(device.FindMenu("Active Shift"));
            ShiftsForJobs.WaitForPage<ReportDetailPage>(_app);
            Assert.EndsWith("| 03/04/2026", Line(WaitFor("03/04/2026"), "T2X-1 |"));
            device.Tap(Row("T2X-1"));
            WaitFor("entry: \"45\"");
            Leave();
        }
    }
}
