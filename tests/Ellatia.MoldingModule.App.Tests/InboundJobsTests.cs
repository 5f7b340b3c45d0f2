using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Ellatia.MoldingModule.App.ViewModels;
using Ellatia.MoldingModule.App.Views;
using SkiaSharp;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static Ellatia.MoldingModule.App.Tests.ShiftsForJobs;

namespace Ellatia.MoldingModule.App.Tests
{
    // J11-J15: inbound receiving, the inspection header, blasting, temperature and inspection, and
    // photo edit, from the inbound page of a shift on JC-1001's first line item (12.750 x 0.375).
    [Collection(AppCollection.Name)]
    public class InboundJobsTests : IDisposable
    {
        static readonly Guid JobCard = new Guid("10000000-0000-0000-0000-000000000001");
        static readonly Guid LineItem = new Guid("20000000-0000-0000-0000-000000000001");
        const string RepairPending = "61000000-0000-0000-0000-000000000002";
        const string AcceptedAfterRepair = "60000000-0000-0000-0000-000000000002";

        readonly AppFixture _app;
        readonly TextDevice _device;
        readonly DataStore _store = new DataStore();

        public InboundJobsTests(AppFixture app)
        {
            _app = app;
            _device = app.Device;
        }

        // J11: pipes received by number and by the scanner get the next production numbers and go
        // up to the server; another tablet's message refills the list once, on the main thread, also
        // after the page appeared again; in delete mode a row goes after the user confirms, on the
        // server too.
        [Fact]
        public void ReceivesByNumberAndByScanAndDeletesARow()
        {
            var shift = NewShift();
            var typed = NewPipe();
            var scanned = NewPipe();
            var next = _app.OnMain(() => _store.GetNextProdNumber(JobCard.ToString()));
            OpenInbound(shift);

            Receive(typed.PipeNo, $"item: ODY{next} | {typed.PipeNo}");
            _device.Tap(_device.Find("qr_code_scanner"));
            WaitFor(() => _device.Screen().Contains("*** PROMPT \"Scan\""));
            _device.Answer(scanned.PipeNo);
            WaitFor(() => _device.Screen().Contains($"item: ODY{next + 1} | {scanned.PipeNo}"));
            var rows = Rows(shift);
            WaitFor(() => rows.All(r => _app.Store.Find("MoldTally", r.Id.ToString()) != null));
            TapRowIn<UpdateBlastInboundItemPage>(1, typed);
            _device.Go("..");
            WaitFor(() => _device.CurrentPage is InboundDetailPage);
            Assert.Equal((1, true), Refills(_app, ((InboundDetailViewModel)_device.CurrentPage.BindingContext).InboundLineItems));
            Assert.Single(Regex.Matches(_device.Screen(), "\\| " + scanned.PipeNo));

            _device.Pick(_device.Find("Select Inbound Mode"), 6);
            _device.Tap(_device.Find(typed.PipeNo));
            WaitFor(() => _device.Screen().Contains("*** ALERT \"DELETE\""));
            _device.Answer("Yes");

            var gone = rows.Single(r => r.PipeId == typed.Id);
            WaitFor(() => _app.Store.Find("MoldTally", gone.Id.ToString()) == null);
            Assert.Equal(new[] { scanned.Id }, Rows(shift).Select(r => r.PipeId));
            Assert.NotNull(_app.Store.Find("MoldTally", rows.Single(r => r.PipeId == scanned.Id).Id.ToString()));
        }

        // The receipt finds only a manifest pipe of the shift's job card and line item sizes, and
        // asks before a second row for a pipe already received.
        [Fact]
        public void ReceiptFindsTheManifestPipeAndAsksBeforeASecondRow()
        {
            var shift = NewShift();
            var pipe = NewPipe();
            var otherJobCard = NewPipe(Guid.NewGuid());
            OpenInbound(shift);

            // 2001 is on JC-1001's manifest, but of its 16.000 x 0.500 line item.
            foreach (var number in new[] { "no-such-pipe", "2001", otherJobCard.PipeNo })
            {
                Receive(number, "This pipe doesn't exisit in manifest");
                _device.Answer("OK");
            }
            Assert.Empty(Rows(shift));

            Receive(pipe.PipeNo, "| " + pipe.PipeNo);
            Receive(pipe.PipeNo, "*** ALERT \"Already Scanned\"");
            _device.Answer("Never Mind");
            Assert.Single(Rows(shift));

            Receive(pipe.PipeNo, "*** ALERT \"Already Scanned\"");
            _device.Answer("Add Any way?");
            WaitFor(() => Rows(shift).Count == 2);
            var rows = Rows(shift).OrderBy(r => r.ProdSeriesNo).ToList();
            Assert.Equal(rows[0].ProdSeriesNo + 1, rows[1].ProdSeriesNo);
            Assert.Equal("ODY" + rows[1].ProdSeriesNo, rows[1].ProdNo);
        }

        // The mode decides where a row tap leads: blasting, the header while the shift has no IR gun
        // or Jeep, the temperature / inspection / status tab, or nowhere in receipt mode. A header
        // saved while the page is open counts.
        [Fact]
        public void TheModeDecidesWhereARowTapLeads()
        {
            var shift = NewShift();
            var pipe = NewPipe();
            OpenInbound(shift);
            Receive(pipe.PipeNo, "| " + pipe.PipeNo);

            TapRowIn<UpdateBlastInboundItemPage>(1, pipe);
            _device.Go("..");
            TapRowIn<UpdateInspectionHeaderPage>(3, pipe);
            _device.Go("..");

            // The header saved from another page or by another tablet's sync.
            shift.IRGunSN = "IR-1";
            shift.JeepCalibrationSN = "JEEP-1";
            _app.OnMain(() => _store.AddShiftAsync(shift));

            foreach (var (mode, tab) in new[] { (2, "Temperature"), (3, "Temperature"), (4, "Inspection"), (5, "Status") })
            {
                TapRowIn<PipeTempAndInboundInspectionPage>(mode, pipe);
                WaitFor(() => _device.Screen().Contains($"tab: {tab} (selected)"));
                _device.Go("..");
            }

            TapRowIn<InboundDetailPage>(0, pipe);
            Assert.IsType<InboundDetailPage>(_device.CurrentPage);
        }

        // J12: the header page shows the shift's IR gun and Jeep data and saves the changes, which
        // go up with the sync.
        [Fact]
        public void HeaderShowsAndSavesTheIrGunAndJeep()
        {
            var shift = NewShift("IR-100", "JEEP-7");
            OpenInbound(shift);
            _device.Tap(_device.Find("Header Info"));
            WaitFor(() => _device.Screen().Contains("entry: \"JEEP-7\""));
            _device.Type(_device.Find("\"IR-100\""), "IR-200");
            _device.Type(_device.Find("\"JEEP-7\""), "JEEP-8");
            _device.Tap(_device.Find("Select date"));
            _device.Set(_device.Find("date:"), "2025-03-04");
            _device.Tap(_device.Find("button: Save"));

            WaitFor(() => _device.CurrentPage is InboundDetailPage);
            var saved = _app.OnMain(() => _store.GetShiftAsync(shift.Id.ToString()));
            Assert.Equal("IR-200", saved.IRGunSN);
            Assert.Equal("JEEP-8", saved.JeepCalibrationSN);
            Assert.Equal(new DateTime(2025, 3, 4), saved.IRGunCalibrationDate?.Date);
            WaitFor(() => (string)_app.Store.Find("Shifts", shift.Id.ToString())["JeepCalibrationSN"] == "JEEP-8");
        }

        // J13: a pipe not blasted yet starts from the shift's newest blasted pipe and shows the mill
        // before blasting of the manifest pipe (seed pipe 1001); the camera's photo is kept as a
        // half-size JPEG, a change of the wheel speed alone can be saved, and the save sends the
        // settings and the photo up.
        [Fact]
        public void BlastingSavesTheSettingsAndUploadsTheShrunkAnchorPhoto()
        {
            var shift = NewShift();
            var pipe = _app.OnMain(() => App.Database.getDatabase().Table<Pipe>().Where(p => p.PipeNo == "1001").FirstAsync());
            _app.OnMain(async () =>
            {
                await _store.AddMoldItemAsync(new MoldTally { Id = Guid.NewGuid(), ShiftId = shift.Id, JobCardId = JobCard, BlastMedia = "Old grit", BlastWheelHertz = 30, BlastCreatedBy = "zoe", BlastCreatedOn = DateTimeOffset.Now.AddHours(-2) });
                await _store.AddMoldItemAsync(new MoldTally { Id = Guid.NewGuid(), ShiftId = shift.Id, JobCardId = JobCard, BlastMedia = "Steel grit", BlastWheelHertz = 45, BlastCreatedBy = "abe", BlastCreatedOn = DateTimeOffset.Now.AddHours(-1) });
            });
            OpenInbound(shift);
            Receive(pipe.PipeNo, "| " + pipe.PipeNo);
            TapRowIn<UpdateBlastInboundItemPage>(1, pipe);
            var blasting = (UpdateBlastingViewModel)_device.CurrentPage.BindingContext;
            WaitFor(() => blasting.IsConnected);

            WaitFor(() => _device.Screen().Contains("entry: \"Steel grit\""));
            Assert.Contains("entry: \"2.5-4", _device.Screen());
            _device.Tap(_device.Find("Anchor Profile Photo"));
            WaitFor(() => _device.Screen().Contains("Saved Data"));
            Assert.DoesNotContain("button: Save", _device.Screen());
            _device.Type(_device.Find("entry: \"45\""), "50");
            _device.Tap(_device.Find("button: Save"));

            WaitFor(() => _device.CurrentPage is InboundDetailPage);
            WaitForHubStopped(blasting);
            var row = Rows(shift).Single(r => r.PipeId == pipe.Id);
            Assert.Equal("Steel grit", row.BlastMedia);
            Assert.Equal(50m, row.BlastWheelHertz);
            var photo = _app.OnMain(() => _store.GetInboundPhotoAsync(row.BlastAnchorProfilePicture.ToString()));
            using (var codec = SKCodec.Create(photo.localPath))
            {
                Assert.Equal(SKEncodedImageFormat.Jpeg, codec.EncodedFormat);
                Assert.Equal(new SKSizeI(32, 24), codec.Info.Size);
            }
            Assert.Equal(50, (double)_app.Store.Find("MoldTally", row.Id.ToString())["BlastWheelHertz"]);
            WaitFor(() => _app.Store.Find("Photos", photo.Id.ToString()) != null);
        }

        // J14: with ReturnUrl=Next the saves go from temperature to inspection (a repair row edited
        // in the grid and a photo, whose edit keeps the typed values) to status and then back; with
        // Pop a save goes straight back.
        [Fact]
        public void TemperatureInspectionAndStatusFollowTheReturnUrl()
        {
            var shift = NewShift("IR-1", "JEEP-1");
            var pipe = NewPipe();
            OpenInbound(shift);
            Receive(pipe.PipeNo, "| " + pipe.PipeNo);
            TapRowIn<PipeTempAndInboundInspectionPage>(2, pipe);

            _device.Type(Entry(0), "80");
            _device.Type(Entry(1), "40");
            _device.Tap(_device.Find("button: Save"));
            WaitFor(() => _device.Screen().Contains("tab: Inspection (selected)"));

            _device.Type(Entry(0), "1");
            _device.Tap(_device.Find("Add Repair"));
            _device.Type(Entry(3), "Holiday at 3 o'clock");
            _device.Type(Entry(6), "Repair Pending");
            _device.Tap(_device.Find("Inspection Photo"));
            WaitFor(() => _device.Screen().Contains("- Inspection"));
            _device.Tap(_device.Find("tap/tap2: image"));
            WaitFor(() => _device.CurrentPage is PhotoEditPage);
            _device.Tap(_device.Find("Cancel"));
            WaitFor(() => _device.CurrentPage is PipeTempAndInboundInspectionPage);
            _device.Tap(_device.Find("button: Save"));
            WaitFor(() => _device.Screen().Contains("tab: Status (selected)"));

            _device.Set(_device.Find("Status Of Pipe"), "Accepted After Repair");
            _device.Tap(_device.Find("button: Save"));
            WaitFor(() => _device.CurrentPage is InboundDetailPage);

            var row = Rows(shift).Single();
            Assert.Equal(80m, row.HeatPrecentage);
            Assert.Equal(40m, row.LeftEndTemp);
            Assert.Equal(1, row.NumberOfHolidays);
            Assert.NotNull(row.TempCreatedOn);
            Assert.NotNull(row.RepairCreatedOn);
            Assert.Equal(AcceptedAfterRepair, row.StatusOfPipeId);
            var repair = Assert.Single(_app.OnMain(() => _store.GetRepairsAsync(row.Id.ToString())));
            Assert.Equal("Holiday at 3 o'clock", repair.Text);
            Assert.Equal(new Guid(RepairPending), repair.StatusOfRepairId);
            Assert.Single(_app.OnMain(() => _store.GetInboundPhotosAsync(row.Id.ToString(), "Inspection")));

            TapRowIn<PipeTempAndInboundInspectionPage>(3, pipe);
            WaitFor(() => _device.Screen().Contains("tab: Temperature (selected)"));
            _device.Tap(_device.Find("button: Save"));
            WaitFor(() => _device.CurrentPage is InboundDetailPage);
        }

        // J15: a photo edited from the blasting page is saved over its file, marked for upload and
        // uploaded.
        [Fact]
        public void EditedPhotoIsSavedAndUploaded()
        {
            var shift = NewShift();
            var file = Path.Combine(_app.DataFolder, Guid.NewGuid() + ".jpg");
            using (var bitmap = new SKBitmap(8, 8))
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 80))
                File.WriteAllBytes(file, data.ToArray());
            File.SetLastWriteTimeUtc(file, new DateTime(2020, 1, 1));
            var pipe = NewPipe();
            var row = new MoldTally { Id = Guid.NewGuid(), ShiftId = shift.Id, JobCardId = JobCard, PipeId = pipe.Id, PipeNo = pipe.PipeNo, BlastAnchorProfilePicture = Guid.NewGuid() };
            var photo = new InboundPhoto { Id = row.BlastAnchorProfilePicture.Value, PhotoType = "Anchor", Remarks = "Anchor", RecordId = row.Id, PipeId = pipe.Id, localPath = file, CreatedOn = DateTimeOffset.Now };
            _app.OnMain(async () =>
            {
                await _store.AddMoldItemAsync(row);
                await _store.AddInboundPhotoAsync(photo);
            });
            OpenInbound(shift);
            TapRowIn<UpdateBlastInboundItemPage>(1, pipe);

            WaitFor(() => _device.Screen().Contains("tap: image"));
            _device.Tap(_device.Find("tap: image"));
            WaitFor(() => _device.CurrentPage is PhotoEditPage);
            _device.Tap(_device.Find("button: Save"));
            WaitFor(() => _device.Screen().Contains("Image Saved"));
            _device.Answer("OK");

            WaitFor(() => _device.CurrentPage is UpdateBlastInboundItemPage);
            Assert.True(File.GetLastWriteTimeUtc(file) > new DateTime(2020, 1, 2));
            WaitFor(() => _app.Store.Find("Photos", photo.Id.ToString()) != null);
            WaitFor(() => !_app.OnMain(() => _store.GetInboundPhotoAsync(photo.Id.ToString())).isDirty);
        }

        // Back to the root of the active shifts, so that no page of these tests stays on its stack.
        public void Dispose()
        {
            _device.Go("//ActiveShiftsPage");
            WaitFor(() => _device.CurrentPage is ActiveShiftsPage);
        }

        // A new shift on JC-1001's first line item, after a full sync brought the job cards down.
        // Not active, so it stays off the active shifts list that other tests read.
        Shift NewShift(string irGunSN = null, string jeepSN = null)
        {
            _app.LogIn();
            _app.OnMain(() => App.DC.SyncAll());
            var shift = new Shift { Id = Guid.NewGuid(), Action = "Inbound", JobCardId = JobCard, JobCardLineItemId = LineItem, Date = DateTime.Today, ShiftDayNight = "Day", IRGunSN = irGunSN, JeepCalibrationSN = jeepSN };
            _app.OnMain(() => _store.AddShiftAsync(shift));
            return shift;
        }

        // A manifest pipe of the line item's sizes that no other test receives.
        Pipe NewPipe(Guid? jobCard = null)
        {
            var pipe = new Pipe { Id = Guid.NewGuid(), JobCardId = jobCard ?? JobCard, PipeODId = "12.750", PipeWTId = "0.375", ColorBand = "Red", PipeNo = "T" + Guid.NewGuid().ToString("N").Substring(0, 6) };
            _app.OnMain(() => App.Database.getDatabase().InsertAsync(pipe));
            return pipe;
        }

        // Opens the inbound page as the dashboard's Inbound button does, once its hub is connected.
        void OpenInbound(Shift shift)
        {
            _device.Go("//ActiveShiftsPage");
            _device.Go($"InboundDetailPage?ShiftId={shift.Id}");
            WaitFor(() => _device.CurrentPage is InboundDetailPage);
            var inbound = (InboundDetailViewModel)_device.CurrentPage.BindingContext;
            WaitFor(() => inbound.IsConnected);
        }

        // Types a pipe number and taps Go, then waits for what the user sees next. A received pipe's
        // row shows up when the hub says that the sync is done.
        void Receive(string pipeNo, string shows)
        {
            _device.Type(_device.Find("entry"), pipeNo);
            _device.Tap(_device.Find("button: Go"));
            WaitFor(_app, shows);
        }

        void TapRowIn<TPage>(int mode, Pipe pipe)
        {
            WaitFor(() => _device.CurrentPage is InboundDetailPage);
            _device.Pick(_device.Find("Select Inbound Mode"), mode);
            WaitFor(() => _device.Screen().Contains(pipe.PipeNo));
            _device.Tap(_device.Find(pipe.PipeNo));
            WaitFor(() => _device.CurrentPage is TPage);
        }

        System.Collections.Generic.List<MoldTally> Rows(Shift shift)
        {
            return _app.OnMain(() => _store.GetShiftLineItemsAsync(shift.Id.ToString())).Where(r => r.PipeNo != null).ToList();
        }

        // The number of the n-th entry on the screen.
        int Entry(int n)
        {
            _device.Screen();
            return _device.Targets.Where(t => t.Text.StartsWith("entry")).ElementAt(n).Number;
        }
    }
}
