/*
 * Drives the app's material receipt and usage screens through the shared device, and checks both
 * the screen text and the stored rows. Each test first calls Open with a job card, line item and
 * date to open a shift. It then seeds lots straight into the store on the main thread with Lot,
 * navigates by tap, menu or route, and waits for rows matched by text or regex. Finally it reads
 * the rows back through the same DataStore calls. Lots from earlier tests stay in the store, so
 * every lookup keys on a lot's unique number or type.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using Xunit;
using static Ellatia.MoldingModule.App.Tests.ShiftsForJobs;

namespace Ellatia.MoldingModule.App.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the AppFixture and never run in parallel, so each test
    /// can drive the single device in turn.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class MaterialsTests
    {
        readonly AppFixture _app;
        readonly DataStore _store = new DataStore();

        public MaterialsTests(AppFixture app)
        {
            _app = app;
        }

        // A lot of its own material type with usages of these quantities, one minute apart.
        MaterialReceived Lot(Guid jobCard, bool? cleared, DateTime? expire, params decimal[] used)
        {
            // An eight-character tag from a new Guid makes the lot number and material type
            // unique, so Find and WaitFor hit only this lot among earlier tests' lots.
            var tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            // Qty 500 is the "500 lbs" the list regexes expect, and cleared and expire are passed
            // through unchanged for the clearance checks.
            var lot = new MaterialReceived { Id = Guid.NewGuid(), Date = DateTimeOffset.Now, LotNumber = "L-" + tag, MaterialType = "Resin-" + tag, Qty = 500, JobCardId = jobCard, ClearedForUse = cleared, Expire = expire };
            _app.OnMain(async () =>
            {
                await _store.AddMaterialReceivedAsync(lot);
                for (int i = 0; i < used.Length; i++)
                    await _store.AddMaterialUsageAsync(new MaterialUsage { Id = Guid.NewGuid(), MaterialReceived = lot.Id, Date = DateTimeOffset.Now.AddMinutes(i - 10), Qty = used[i], JobCardId = jobCard });
            });
            return lot;
        }

        /// <summary>
        /// An expiry a year ahead keeps a lot unexpired for the usage checks.
        /// </summary>
        static readonly DateTime NextYear = DateTime.Today.AddYears(1);

        // J28: the job card's lots with the quantity used, from the dashboard (also before it has
        // loaded its job card) and from the menu, which uses the current shift's job card.
        [Fact]
        public void ListsTheJobCardsReceipts()
        {
            Open(_app, JobCard2, LineItem2, new DateTime(2023, 2, 6));
            // Usages of 30 and 45 make the "75 lbs" used quantity that AssertListed matches.
            var lot = Lot(JobCard2, true, NextYear, 30m, 45m);
            // This lot is on the other job card, and AssertListed requires it to be absent from
            // JobCard2's list.
            var other = Lot(JobCard1, true, NextYear);
            var device = _app.Device;
            void AssertListed()
            {
                WaitForPage<MaterialsReceiptPage>(_app);
                // [^\n]* keeps the match inside the lot's own row, so 500 received and 75 used
                // must sit on that line.
                var screen = WaitForMatch(_app, lot.LotNumber + @"[^\n]*\| 500 lbs \| 75 lbs");
                Assert.DoesNotContain(other.LotNumber, screen);
            }

            device.Tap(device.Find("Materials"));
            AssertListed();
            device.Back();
            // A fresh view model that has loaded no job card runs the Materials command on the
            // main thread, and WaitIdle lets its navigation settle.
            _app.OnMain(() =>
            {
                new ShiftDetailViewModel().GoToMaterialsCommand.Execute(null);
                return Task.CompletedTask;
            });
            device.WaitIdle();
            AssertListed();
            device.Back();
            // The menu path takes the current shift's job card, which is JobCard2 from Open above.
            device.Menu(device.FindMenu("Material Received"));
            AssertListed();
        }

        // J29: a new receipt shows in the job card's list.
        [Fact]
        public void AddsANewReceiptToTheJobCardsList()
        {
            Open(_app, JobCard1, LineItem1, new DateTime(2023, 2, 7));
            var lotNumber = "N-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var device = _app.Device;
            device.Tap(device.Find("Materials"));

            device.Tap(device.Find("Add Material Received"));
            var form = WaitForPage<NewMaterialReceiptPage>(_app).BindingContext;
            device.Pick(Target(_app, "picker", 0), 2);
            device.Pick(Target(_app, "picker", 1), 2);
            device.Type(Target(_app, "entry", 0), lotNumber);
            device.Type(Target(_app, "entry", 1), "20");
            device.Tap(device.Find("Save"));

            // A new receipt shows its 20 lbs received and 0 lbs used.
            WaitForMatch(_app, lotNumber + @" \| Pail \| Dye \| 20 lbs \| 0 lbs");
            // Waits for the form's hub to stop before the store is read.
            WaitForHubStopped(form);
            // Single fails if the receipt was saved twice or not at all under JobCard1.
            var stored = _app.OnMain(() => _store.GetMaterialReceivedAsync(JobCard1.ToString())).Single(m => m.LotNumber == lotNumber);
            // A new receipt is left unjudged, so ClearedForUse is null, not false.
            Assert.Null(stored.ClearedForUse);
            device.Back();
        }

        // J30: a usage's quantity edited on the lot's page; the lot's used quantity is the sum of its
        // usages, and the edit ends no other open usage.
        [Fact]
        public void EditsAUsageQuantity()
        {
            Open(_app, JobCard1, LineItem1, new DateTime(2023, 2, 10));
            var lot = Lot(JobCard1, true, NextYear, 30m, 45m);
            // Ordered by date, usages[0] is the 30 lbs usage and usages[1] the 45 lbs one.
            var usages = _app.OnMain(() => _store.GetMaterialUsageAsync(lot.Id.ToString())).OrderBy(u => u.Date).ToList();
            var device = _app.Device;
            device.Tap(device.Find("Materials"));
            WaitFor(_app, lot.LotNumber);
            device.Tap(device.Find(lot.LotNumber));

            WaitFor(_app, "30 lbs");
            device.Tap(device.Find("30 lbs"));
            device.Answer("50");

            WaitFor(_app, "50 lbs");
            Assert.Equal(50m, _app.OnMain(() => _store.GetMaterialUsageByIdAsync(usages[0].Id.ToString())).Qty);
            // Editing the first usage must leave the second usage's DateEnd unset.
            Assert.Null(_app.OnMain(() => _store.GetMaterialUsageByIdAsync(usages[1].Id.ToString())).DateEnd);
            device.Back();
            // 50 + 45 = 95 lbs used after the edit.
            WaitForMatch(_app, lot.LotNumber + @"[^\n]*\| 500 lbs \| 95 lbs");
        }

        // J31: a lot is cleared for use by editing it, and stays in its job card's list (opened
        // from the menu).
        [Fact]
        public void ClearsAReceiptForUseByEditingIt()
        {
            Open(_app, JobCard1, LineItem1, new DateTime(2023, 2, 8));
            // A null clearance is what the lot page shows as "Not Cleared".
            var lot = Lot(JobCard1, null, NextYear);
            var device = _app.Device;
            device.Menu(device.FindMenu("Material Received"));
            WaitFor(_app, lot.LotNumber);
            device.Tap(device.Find(lot.LotNumber));
            WaitFor(_app, "Not Cleared");

            device.Tap(device.Find("Edit"));
            var form = WaitForPage<EditMaterialReceiptPage>(_app).BindingContext;
            // Turns clearance on and taps the date field before saving.
            device.Set(Target(_app, "switch"), "on");
            device.Tap(device.Find("Select date"));
            device.Tap(device.Find("Save"));

            WaitForPage<MaterialsUsagePage>(_app);
            WaitFor(() => !device.Screen().Contains("Not Cleared"));
            WaitForHubStopped(form);
            var stored = _app.OnMain(() => _store.GetMaterialReceivedByIdAsync(lot.Id.ToString()));
            // The tuple checks clearance, the clearing user and the kept job card in one
            // assertion.
            Assert.Equal((true, App.UserId, JobCard1), (stored.ClearedForUse, stored.ClearedBy, stored.JobCardId));
            device.Back();
            WaitForMatch(_app, lot.LotNumber + @"[^\n]*\| True");
        }

        // J32: a usage added to a cleared lot shows in its list and in the lot's used quantity
        // (opened from the menu).
        [Fact]
        public void AddsAUsageToAClearedLot()
        {
            Open(_app, JobCard1, LineItem1, new DateTime(2023, 2, 9));
            // The lot starts with no usages, so Assert.Single below sees only the one added here.
            var lot = Lot(JobCard1, true, NextYear);
            var device = _app.Device;
            device.Menu(device.FindMenu("Material Received"));
            WaitFor(_app, lot.LotNumber);
            device.Tap(device.Find(lot.LotNumber));

            WaitFor(_app, lot.MaterialType);
            device.Tap(device.Find("Add Material Usage"));
            WaitForPage<NewMaterialUsagePage>(_app);
            device.Type(Target(_app, "entry"), "12");
            device.Tap(device.Find("Save"));

            WaitFor(_app, "| 12 lbs");
            var usage = Assert.Single(_app.OnMain(() => _store.GetMaterialUsageAsync(lot.Id.ToString())));
            Assert.Equal((12m, JobCard1, App.UserId), (usage.Qty, usage.JobCardId, usage.UsedBy));
            device.Back();
            // The used quantity is now the single 12 lbs usage.
            WaitForMatch(_app, lot.LotNumber + @"[^\n]*\| 500 lbs \| 12 lbs");
        }

        // A new usage is refused for a lot that is not cleared, expired, or has no expiry date.
        [Fact]
        public void OnlyAClearedUnexpiredLotTakesANewUsage()
        {
            Open(_app, JobCard1, LineItem1, new DateTime(2023, 2, 11));
            var device = _app.Device;
            // The four refused cases are unjudged, not cleared, expired yesterday, and cleared
            // with no expiry date.
            foreach (var lot in new[] { Lot(JobCard1, null, NextYear), Lot(JobCard1, false, NextYear), Lot(JobCard1, true, DateTime.Today.AddDays(-1)), Lot(JobCard1, true, null) })
            {
                // The route opens the lot's usage page directly with its Id and job card.
                device.Go($"MaterialsUsagePage?Id={lot.Id}&JobCardId={JobCard1}");
                WaitFor(_app, lot.MaterialType);
                device.Tap(device.Find("Add Material Usage"));
                WaitFor(_app, "cannot be used");
                device.Answer("ok");
                device.Back();
            }

            // A cleared lot that expires next year is the control case, and its add form opens.
            var cleared = Lot(JobCard1, true, NextYear);
            device.Go($"MaterialsUsagePage?Id={cleared.Id}&JobCardId={JobCard1}");
            WaitFor(_app, cleared.MaterialType);
            device.Tap(device.Find("Add Material Usage"));
            WaitForPage<NewMaterialUsagePage>(_app);
            // Cancel leaves the form without saving a usage.
            device.Tap(device.Find("Cancel"));
            device.Back();
        }
    }
}
