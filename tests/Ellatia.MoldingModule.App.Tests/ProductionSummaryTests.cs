/*
 * Exercises the production summary page of a shift through the fixture's device and the page's
 * view model. Each test opens a shift of JobCard1 and LineItem1 on a day of its own with
 * ShiftsForJobs.Open. OpenSummary then taps Production Summary on the dashboard and hands back the
 * view model, so figures can be read directly instead of parsed from the screen. The first test
 * walks every tab to End Shift and checks the server store, the second seeds two tallies and
 * checks the derived figures, and the third checks labor hours and what a reopened summary
 * restores.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using Xunit;
using static Ellatia.MoldingModule.App.Tests.ShiftsForJobs;

namespace Ellatia.MoldingModule.App.Tests
{
    [Collection(AppCollection.Name)]
    public class ProductionSummaryTests
    {
        readonly AppFixture _app;

        public ProductionSummaryTests(AppFixture app)
        {
            _app = app;
        }

        /// <summary>
        /// Needs a shift already opened. Waiting for the dashboard first makes the tap land on its
        /// button, and the cast view model is the one the page is bound to.
        /// </summary>
        AddProductionSummaryViewModel OpenSummary()
        {
            WaitForDashboard(_app);
            _app.Device.Tap(_app.Device.Find("Production Summary"));
            return (AddProductionSummaryViewModel)WaitForPage<AddProductionSummaryPage>(_app).BindingContext;
        }

        // J25: the hub is connected; labor and comments, Continue through the tabs, the review PDF
        // from the server, sign and End Shift: the server ends the shift and after a sync the
        // active shifts drop it.
        [Fact]
        public void EndsTheShiftFromTheProductionSummary()
        {
            // The shift's date is what the final refresh waits to see gone from the active shifts.
            var shift = Open(_app, JobCard1, LineItem1, new DateTime(2023, 2, 1));
            var device = _app.Device;
            var viewModel = OpenSummary();
            // Continue is only tapped once the view model reports the hub connected and the job
            // card number is on screen, so the walk starts on a loaded summary.
            WaitFor(() => viewModel.IsConnected);
            WaitFor(_app, "JC-1001");

            device.Tap(device.Find("Continue"));
            WaitFor(_app, "tab: Labor (selected)");
            device.Type(Target(_app, "entry", 0, "- Operator"), "2");
            device.Tap(device.Find("Continue"));
            WaitFor(_app, "tab: Comments (selected)");
            device.Type(Target(_app, "editor"), "No incidents");
            device.Type(Target(_app, "entry", 0, "Manager on Shift"), "Mia Manager");
            device.Tap(device.Find("Continue"));
            WaitFor(_app, "Inbound Receipt: PDF, ");
            // Select Report asks for a report by name; the answer swaps the review PDF from the
            // inbound receipt to the production card.
            device.Tap(device.Find("Select Report"));
            device.Answer("Production Card");
            WaitFor(_app, "Production Card: PDF, ");
            device.Tap(device.Find("Sign here"));
            device.Tap(device.Find("Sign and End Shift"));
            WaitFor(_app, "This Shift is complete");
            device.Answer("Go Back to Start");

            WaitForPage<ActiveShiftsPage>(_app);
            Assert.False((bool)_app.Store.Find("Shifts", shift.Id.ToString())["isActive"]);
            var summary = _app.Store.All("ProdSummaries").OfType<JsonObject>().Single(s => (string)s["InboundShiftId"] == shift.Id.ToString());
            Assert.Equal("Mia Manager", (string)summary["MgrOnShift"]);
            Assert.NotNull(summary["Signature"]);
            var labor = _app.Store.All("ProdSummaryLaborUsages").OfType<JsonObject>().Single(l => (string)l["ProductionCardSummaryId"] == (string)summary["Id"] && (string)l["LaborType"] == "Operator");
            // Two operators at the multiplier of 12 give 24 hours on the server's labor row.
            Assert.Equal(24m, (decimal)labor["LaborActualHrs"]);
            // After the sync, the ended shift's date no longer shows among the active shifts.
            device.Refresh(device.Find("refresh"));
            WaitFor(() => !device.Screen().Contains("02/01/23"));
        }

        // The figures come from the shift's rows (footage by pull and outbound time, joints by
        // acceptance, coating hours from first receipt to last outbound) and, for the materials,
        // from the injected flow times each line item material's density, against its budget share.
        [Fact]
        public void SummaryFiguresComeFromTheShiftRowsAndTheLineItemMaterials()
        {
            var day = new DateTime(2023, 2, 2);
            var shift = Open(_app, JobCard1, LineItem1, day);
            var store = new DataStore();
            // Each pipe is stored with its length, since the footage figures come from the pipe.
            // Receipt is one hour before injection starts, pull ends 20 minutes after, and
            // outbound is 2 hours after.
            MoldTally Mold(decimal length, int hour, decimal fast, decimal slow, int fastMinutes, int slowMinutes, bool accepted)
            {
                var pipe = new Pipe { Id = Guid.NewGuid(), CurrentLength = length };
                _app.OnMain(() => App.Database.getDatabase().InsertAsync(pipe));
                var start = new DateTimeOffset(day.AddHours(hour));
                return new MoldTally
                {
                    Id = Guid.NewGuid(), ShiftId = shift.Id, JobCardId = JobCard1, PipeId = pipe.Id, CreatedOn = start.AddHours(-1),
                    StartInjection = start, StartSlowInjection = start.AddMinutes(fastMinutes), EndInjection = start.AddMinutes(fastMinutes + slowMinutes),
                    FastGPM = fast, SlowGPM = slow, EndPull = start.AddMinutes(20), OutboundCreatedOn = start.AddHours(2), IsAccepted = accepted
                };
            }
            // Good: 40 ft from 07:00, 3 gpm for 2 min then 1 gpm for 3 min. Rejected: 38 ft from
            // 08:00, 4 gpm for 1 min then 2 gpm for 2 min.
            var good = Mold(40m, 7, 3m, 1m, 2, 3, true);
            var rejected = Mold(38m, 8, 4m, 2m, 1, 2, false);
            _app.OnMain(async () =>
            {
                await store.AddMoldItemAsync(good);
                await store.AddMoldItemAsync(rejected);
            });

            var vm = OpenSummary();

            // Both pipes are pulled and outbound, so 40 + 38 = 78 ft coated; acceptance splits it
            // into 40 good and 38 rejected.
            Assert.Equal(78m, vm.ActualCoatedFootage);
            Assert.Equal(40m, vm.TotalGoodFootage);
            Assert.Equal(38m, vm.RejectFootage);
            Assert.Equal(1, vm.GoodJoints);
            Assert.Equal(1, vm.RejectJoints);
            // The first receipt is the good pipe's 06:00 and the last outbound is the rejected
            // pipe's 08:00 + 2 h = 10:00, so 4 hours.
            Assert.Equal(4m, vm.CoatingHrs);
            // flow: 3 gpm x 2 min + 1 x 3 + 4 x 1 + 2 x 2 = 17 gal; budget share of 78 ft of 400 ft.
            Assert.Equal(17m * 9.1m, vm.ActualResinUsed);
            // The line item's 500 budget over 400 ft, scaled to 78 ft, is 97.5.
            Assert.Equal(500m / 400m * 78m, vm.TheoreticalResinUsed);
            Assert.Equal(17m * 10.2m, vm.ActualCatalystUsed);
            Assert.Equal(125m / 400m * 78m, vm.TheoreticalCatalystUsed);
            Assert.Equal(17m * 8.5m, vm.ActualDyeUsed);
            Assert.Equal(5m / 400m * 78m, vm.TheoreticalDyeUsed);
            // Leaves the summary so the next test starts from its dashboard.
            _app.Device.Back();
        }

        // A labor count gives hours by LaborMultiplier (12) until the hours are typed over; Continue
        // saves, and the summary opened again shows the saved labor and comments.
        [Fact]
        public void LaborHoursFollowTheMultiplierAndTheSummaryIsRestored()
        {
            Open(_app, JobCard1, LineItem1, new DateTime(2023, 2, 3));
            var device = _app.Device;
            var vm = OpenSummary();
            device.Tab(device.Find("tab: Labor"));
            // Counts give 2 × 12 = 24 and 3 × 12 = 36 hours.
            device.Type(Target(_app, "entry", 0, "- Operator"), "2");
            device.Type(Target(_app, "entry", 0, "- Helper"), "3");
            Assert.Equal(24m, vm.ProductionLabors.Single(l => l.Labor == "Operator").Hrs);
            Assert.Equal(36m, vm.ProductionLabors.Single(l => l.Labor == "Helper").Hrs);
            // Hours typed over (30) stay when the helper count later changes to 4.
            device.Type(Target(_app, "entry", 1, "- Helper"), "30");
            device.Type(Target(_app, "entry", 0, "- Helper"), "4");
            Assert.Equal(30m, vm.ProductionLabors.Single(l => l.Labor == "Helper").Hrs);
            device.Tab(device.Find("tab: Comments"));
            device.Type(Target(_app, "entry", 0, "Manager on Shift"), "Kim Lee");
            // Continue saves the labor and comments and moves on to Review.
            device.Tap(device.Find("Continue"));
            WaitFor(_app, "tab: Review (selected)");
            device.Back();

            // A fresh page and view model must load the saved count 4, hours 30 and the manager
            // name from storage.
            vm = OpenSummary();
            var helper = vm.ProductionLabors.Single(l => l.Labor == "Helper");
            Assert.Equal((4m, 30m), (helper.Qty, helper.Hrs));
            Assert.Equal(24m, vm.ProductionLabors.Single(l => l.Labor == "Operator").Hrs);
            Assert.Equal("Kim Lee", vm.MgrOnShift);
            device.Back();
        }
    }
}
