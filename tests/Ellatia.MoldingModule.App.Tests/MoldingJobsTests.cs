using System;
using System.Linq;
using System.Text.RegularExpressions;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    // J16-J19: the molding board, selecting pipes to mold, the mold cards and the timing override.
    [Collection(AppCollection.Name)]
    public class MoldingJobsTests
    {
        static readonly Guid JobCard = new Guid("10000000-0000-0000-0000-000000000001");
        static readonly Guid LineItem = new Guid("20000000-0000-0000-0000-000000000001");

        readonly AppFixture _app;
        readonly DataStore _store = new DataStore();

        public MoldingJobsTests(AppFixture app)
        {
            _app = app;
        }

        // J16: the board shows a synced shift and its fields; the number of molds and the injection
        // head operator are saved on the shift and go up with the next sync; the hub is connected,
        // and another tablet's message refills the board once, on the main thread, also after the
        // board appeared again.
        [Fact]
        public void BoardSavesTheShiftFieldsForTheNextSync()
        {
            _app.LogIn();
            var shift = NewShift(2);
            var molded = Receive(shift, m => m.MoldingCreatedOn = DateTimeOffset.Now);
            _app.OnMain(() => App.DC.Sync2());
            var device = _app.Device;
            var board = (MoldingDetailViewModel)Board(shift).BindingContext;

            var screen = ShiftsForJobs.WaitFor(_app, "12.750 OD x 0.375");
            Assert.Contains("JC-1001", screen);
            Assert.Contains($"[{NumberAfter(screen, "Number of Molds", 2)}] entry: \"2\"", screen);
            Assert.True(device.Loop.Invoke(() => board.IsConnected));
            Assert.DoesNotContain(device.Targets, t => t.Text.Contains("cloud_sync"));
            device.Tap(device.Find("Start Mold"));
            device.Back();
            Assert.Equal((1, true), ShiftsForJobs.Refills(_app, ((MoldingDetailViewModel)device.CurrentPage.BindingContext).MoldLineItems));
            Assert.Single(Regex.Matches(device.Screen(), molded.PipeNo));

            device.Tap(NumberAfter(device.Screen(), "Number of Molds", 3));
            device.Type(NumberAfter(device.Screen(), "Injection Head Oper", 1), "Omar Ruiz");
            ShiftsForJobs.WaitFor(() => _app.OnMain(() => _store.GetShiftAsync(shift.Id.ToString())).InjectionHeadOperator == "Omar Ruiz");
            _app.OnMain(() => App.DC.Sync2());

            var up = _app.Store.Find("Shifts", shift.Id.ToString());
            Assert.Equal(3, (int)up["NumberOfMolds"]);
            Assert.Equal("Omar Ruiz", (string)up["InjectionHeadOperator"]);
            Assert.Equal("100:25", (string)up["MixingMethodRatio"]);
            device.Go("//ActiveShiftsPage");
        }

        // J17: Start Mold lists the shift's pipes; a tap gives the next mold number; Ready molds
        // them in one session with the board's values and opens the mold page with their cards.
        [Fact]
        public void ReadyMoldsTheTappedPipesInOneSession()
        {
            _app.LogIn();
            var shift = NewShift(2);
            var a = Receive(shift);
            var b = Receive(shift);
            var device = _app.Device;
            Board(shift);
            var screen = device.Screen();
            device.Type(NumberAfter(screen, "Ambiant Temp", 2), "22");
            device.Type(NumberAfter(screen, "Fast", 2), "5");
            device.Type(NumberAfter(screen, "Slow", 5), "2");
            device.Tap(device.Find("Start Mold"));
            ShiftsForJobs.WaitForPage<SelectPipeToMoldPage>(_app);

            ShiftsForJobs.WaitFor(_app, a.PipeNo);
            device.Tap(device.Find(a.PipeNo));
            device.Tap(device.Find(b.PipeNo));
            Assert.Contains($"{a.PipeNo} | 1 |", device.Screen());
            Assert.Contains($"{b.PipeNo} | 2 |", device.Screen());
            device.Tap(device.Find("Ready"));

            ShiftsForJobs.WaitForPage<AddMoldItemPage>(_app);
            Assert.Contains("Mold 1", ShiftsForJobs.WaitFor(_app, "Mold 2"));
            var ma = Row(a.Id);
            var mb = Row(b.Id);
            Assert.Equal(1, ma.Mold);
            Assert.Equal(2, mb.Mold);
            Assert.NotNull(ma.Session);
            Assert.Equal(ma.Session, mb.Session);
            Assert.NotNull(ma.MoldingCreatedOn);
            Assert.Equal("100:25", ma.MoldMixRatio);
            Assert.Equal(22m, ma.AmbiantTemp);
            Assert.Equal(5m, ma.FastGPM);
            Assert.Equal(2m, ma.SlowGPM);
            device.Go("//ActiveShiftsPage");
        }

        // J18: on the card, temperatures and remarks, Next flips to the timer face, the four times
        // are recorded in turn, Save; the row reaches the server with the pour's mix ratio kept.
        [Fact]
        public void MoldCardRecordsTemperaturesAndTheFourTimes()
        {
            _app.LogIn();
            var shift = NewShift(1);
            var pipe = Receive(shift);
            var device = _app.Device;
            Board(shift);
            device.Tap(device.Find("Start Mold"));
            ShiftsForJobs.WaitFor(_app, pipe.PipeNo);
            device.Tap(device.Find(pipe.PipeNo));
            device.Tap(device.Find("Ready"));

            ShiftsForJobs.WaitForPage<AddMoldItemPage>(_app);
            device.Type(device.Find("North mold"), "31.5");
            device.Type(device.Find("South mold"), "32");
            device.Type(device.Find("North pipe"), "40");
            device.Type(device.Find("Remarks"), "first pour");
            device.Tap(device.Find("Next"));
            foreach (var record in new[] { "Start injection", "Start slow injection", "End injection", "Pipe removal" })
                device.Tap(device.Find(record));
            Assert.Matches(@"Total pipe\r?\n\d+' \d+""", device.Screen());
            device.Tap(device.Find("Save"));

            ShiftsForJobs.WaitFor(() => _app.Store.Find("MoldTally", pipe.Id.ToString())?["EndPull"] != null);
            var up = _app.Store.Find("MoldTally", pipe.Id.ToString());
            Assert.Equal(31.5m, (decimal)up["NorthMoldTemp"]);
            Assert.Equal(32m, (decimal)up["SouthMoldTemp"]);
            Assert.Equal(40m, (decimal)up["NorthPipeTemp"]);
            Assert.Equal("first pour", (string)up["MoldRemarks"]);
            Assert.Equal("100:25", (string)up["MoldMixRatio"]);
            var times = new[] { "StartInjection", "StartSlowInjection", "EndInjection", "EndPull" }
                .Select(t => DateTimeOffset.Parse((string)up[t])).ToList();
            Assert.True(times.Zip(times.Skip(1), (x, y) => x < y).All(ok => ok));
            device.Go("//ActiveShiftsPage");
        }

        // J19: Override (on the timer face of a card opened on the board) shows the mold's timings,
        // saves the changed ones, the card shows them and their total on return, and the next
        // sync uploads them.
        [Fact]
        public void OverrideChangesTheTimingsAndUploadsThem()
        {
            _app.LogIn();
            var shift = NewShift(1);
            var start = new DateTimeOffset(DateTime.UtcNow.Date.AddHours(10), TimeSpan.Zero);
            var pipe = Receive(shift, mold =>
            {
                mold.Mold = 1;
                mold.Session = Guid.NewGuid();
                mold.MoldingCreatedOn = start;
                mold.FastGPM = 5;
                mold.SlowGPM = 2;
                mold.AmbiantTemp = 20;
                mold.StartInjection = start;
                mold.StartSlowInjection = start.AddSeconds(40);
                mold.EndInjection = start.AddSeconds(130);
                mold.EndPull = start.AddSeconds(735);
            });
            var device = _app.Device;
            Board(shift);
            ShiftsForJobs.WaitFor(_app, pipe.PipeNo);
            device.Tap(device.Find(pipe.PipeNo));
            ShiftsForJobs.WaitForPage<AddMoldItemPage>(_app);
            device.Tap(device.Find("Next"));
            device.Tap(device.Find("Override"));

            var page = ShiftsForJobs.WaitForPage<UpdateMoldingPage>(_app);
            var vm = (UpdateMoldingViewModel)page.BindingContext;
            Assert.Equal(new[] { 0, 40, 1, 30, 10, 5 }, device.Loop.Invoke(() => new[] { vm.Min1, vm.Sec1, vm.Min2, vm.Sec2, vm.Min3, vm.Sec3 }));
            Assert.Equal(start.LocalDateTime, device.Loop.Invoke(() => vm.StartInjection));
            var screen = device.Screen();
            device.Type(NumberAfter(screen, "Fast Injection", 2), "50");
            device.Type(NumberAfter(screen, "Time in mold After", 1), "12");
            device.Tap(device.Find("Save"));

            ShiftsForJobs.WaitForPage<AddMoldItemPage>(_app);
            ShiftsForJobs.WaitForHubStopped(vm);
            screen = ShiftsForJobs.WaitFor(_app, "10:14:25");
            Assert.Single(Regex.Matches(screen, "Mold 1"));
            Assert.Contains("10:00:50", screen);
            Assert.Contains("10:02:20", screen);
            Assert.Contains("10:14:25", screen);
            Assert.Equal(2, Regex.Matches(screen, "14' 25\"").Count);

            _app.OnMain(() => App.DC.Sync2());
            var up = _app.Store.Find("MoldTally", pipe.Id.ToString());
            Assert.Equal(start.AddSeconds(50), DateTimeOffset.Parse((string)up["StartSlowInjection"]));
            Assert.Equal(start.AddSeconds(140), DateTimeOffset.Parse((string)up["EndInjection"]));
            Assert.Equal(start.AddSeconds(865), DateTimeOffset.Parse((string)up["EndPull"]));
            device.Go("//ActiveShiftsPage");
        }

        // Moldable pipes are the shift's received pipes not molded yet whose status is accepted
        // or not set, in the order their status was given.
        [Fact]
        public void MoldablePipesAreTheShiftsUnmoldedAcceptedOrUnjudgedPipes()
        {
            var accepted = new StatusOfPipe { Id = Guid.NewGuid(), Status = "Accepted", Accepted = true };
            var rejected = new StatusOfPipe { Id = Guid.NewGuid(), Status = "Rejected", Accepted = false };
            _app.OnMain(async () =>
            {
                await App.Database.getDatabase().InsertAsync(accepted);
                await App.Database.getDatabase().InsertAsync(rejected);
            });
            var shift = NewShift(2);
            var ok = Receive(shift, m => { m.StatusOfPipeId = accepted.Id.ToString(); m.StatusCreatedOn = DateTimeOffset.Now; });
            var unjudged = Receive(shift);
            Receive(shift, m => { m.StatusOfPipeId = rejected.Id.ToString(); m.StatusCreatedOn = DateTimeOffset.Now; });
            Receive(shift, m => m.MoldingCreatedOn = DateTimeOffset.Now);
            Receive(NewShift(2));

            var moldable = _app.OnMain(() => _store.GetMoldablePipes(shift.Id.ToString()));

            Assert.Equal(new[] { unjudged.PipeNo, ok.PipeNo }, moldable.Select(m => m.PipeNo));
        }

        // A tap gives the lowest free mold number up to the number of molds, a double tap clears
        // it, and Ready does nothing until every mold has a pipe.
        [Fact]
        public void MoldNumbersGoToTheLowestFreeMoldAndReadyWaitsForAllMolds()
        {
            _app.LogIn();
            var shift = NewShift(2);
            var a = Receive(shift);
            var b = Receive(shift);
            var c = Receive(shift);
            var device = _app.Device;
            Board(shift);
            device.Tap(device.Find("Start Mold"));

            ShiftsForJobs.WaitFor(_app, a.PipeNo);
            device.Tap(device.Find(a.PipeNo));
            device.Tap(device.Find(b.PipeNo));
            device.Tap(device.Find(c.PipeNo));
            Assert.Contains($"{c.PipeNo} | {c.ProdNo}", device.Screen());
            device.Tap2(device.Find(a.PipeNo));
            Assert.Contains($"{a.PipeNo} | {a.ProdNo}", device.Screen());

            device.Tap(device.Find("Ready"));
            ShiftsForJobs.WaitForPage<SelectPipeToMoldPage>(_app);
            Assert.Null(Row(b.Id).Session);

            device.Tap(device.Find(c.PipeNo));
            Assert.Contains($"{c.PipeNo} | 1 |", device.Screen());
            Assert.Contains($"{b.PipeNo} | 2 |", device.Screen());
            device.Go("//ActiveShiftsPage");
        }

        // The override adds the durations in turn from the start of injection (seconds may run
        // over a minute); a mold with only some times recorded opens with zeros for the rest.
        [Fact]
        public void OverrideAddsTheDurationsInTurn()
        {
            _app.LogIn();
            var start = new DateTimeOffset(DateTime.Today.AddHours(9));
            var mold = Receive(NewShift(1), m =>
            {
                m.StartInjection = start;
                m.StartSlowInjection = start.AddSeconds(75);
            });
            var device = _app.Device;
            device.Go($"UpdateMoldingPage?Id={mold.Id}");

            var vm = (UpdateMoldingViewModel)ShiftsForJobs.WaitForPage<UpdateMoldingPage>(_app).BindingContext;
            Assert.Equal(new[] { 1, 15, 0, 0, 0, 0 }, device.Loop.Invoke(() => new[] { vm.Min1, vm.Sec1, vm.Min2, vm.Sec2, vm.Min3, vm.Sec3 }));
            var screen = device.Screen();
            device.Type(NumberAfter(screen, "Slow Injection", 2), "95");
            device.Type(NumberAfter(screen, "Time in mold After", 1), "2");
            device.Type(NumberAfter(screen, "Time in mold After", 2), "30");
            device.Tap(device.Find("Save"));

            ShiftsForJobs.WaitFor(() => !(device.CurrentPage is UpdateMoldingPage));
            var saved = Row(mold.Id);
            Assert.Equal(start, saved.StartInjection);
            Assert.Equal(start.AddSeconds(75), saved.StartSlowInjection);
            Assert.Equal(start.AddSeconds(170), saved.EndInjection);
            Assert.Equal(start.AddSeconds(320), saved.EndPull);
        }

        // A molding shift on JC-1001's first line item.
        Shift NewShift(int molds)
        {
            var shift = new Shift
            {
                Id = Guid.NewGuid(),
                Action = "Molding",
                ShiftDayNight = "Day",
                Date = DateTime.Today,
                JobCardId = JobCard,
                JobCardNo = "JC-1001",
                JobCardLineItemId = LineItem,
                NumberOfMolds = molds
            };
            _app.OnMain(() => _store.AddShiftAsync(shift));
            return shift;
        }

        // A pipe received on the shift, stored as the inbound page stores it.
        MoldTally Receive(Shift shift, Action<MoldTally> change = null)
        {
            var number = "T" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var pipe = new MoldTally
            {
                Id = Guid.NewGuid(),
                Action = "Molding",
                isDirty = true,
                CreatedOn = DateTimeOffset.Now,
                PipeNo = number,
                PipeId = Guid.NewGuid(),
                ShiftId = shift.Id,
                JobCardId = JobCard,
                JobCardLineItemId = LineItem,
                ProdNo = "P" + number
            };
            change?.Invoke(pipe);
            _app.OnMain(() => _store.AddMoldItemAsync(pipe));
            return pipe;
        }

        // The shift's molding board, as the shift's Molding button opens it, once its hub is
        // connected (the badge is no longer a tap target).
        MoldingDetailPage Board(Shift shift)
        {
            _app.Device.Go($"MoldingDetailPage?ShiftId={shift.Id}");
            var page = ShiftsForJobs.WaitForPage<MoldingDetailPage>(_app);
            ShiftsForJobs.WaitFor(() => !_app.Device.Screen().Contains("tap: image baseline_cloud_sync"));
            return page;
        }

        MoldTally Row(Guid id) => _app.OnMain(() => _store.GetMoldItemAsync(id.ToString()));

        // The number of the nth thing the user can act on after the line that says label.
        static int NumberAfter(string screen, string label, int nth)
        {
            var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
            return lines.Skip(lines.IndexOf(label) + 1)
                .Select(l => Regex.Match(l, @"^\[(\d+)\]"))
                .Where(m => m.Success)
                .Select(m => int.Parse(m.Groups[1].Value))
                .ElementAt(nth - 1);
        }
    }
}
