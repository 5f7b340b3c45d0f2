/*
 * Checks DataStore rules against the app's SQLite database: a new material usage end-dates the
 * earlier open usages of its material type, deleting a mold leaves a DeletedId row for sync, a
 * shift's WIP footage leaves out other job cards' molds, and the next production number follows a
 * job card's highest. Each test makes fresh Guids, so rows that other tests left in the shared
 * database never match its queries. Every store call runs on the device's main thread through
 * OnMain, which blocks until the call's task ends.
 */
using System;
using System.Linq;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    // The rules of DataStore that the jobs rest on, against the app's own SQLite file.
    [Collection(AppCollection.Name)]
    public class DataStoreTests
    {
        readonly AppFixture _app;
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// DataStore over the same database file that App.Database opens.
        /// </summary>
        readonly DataStore _store = new DataStore();

        // The syncs that earlier tests started have ended, so that none cleans the rows read here.
        public DataStoreTests(AppFixture app)
        {
            _app = app;
            _app.Device.WaitIdle();
        }

        [Fact]
        public void NewUsageEndDatesTheOpenUsagesOfTheSameMaterialTypeOnly()
        {
            // Random suffixes make the material types unique. resinLot2 is a different lot of
            // resinLot1's type, so the rule is shown to go by material type, not by lot.
            var resinLot1 = new MaterialReceived { Id = Guid.NewGuid(), MaterialType = "Resin-" + Guid.NewGuid() };
            var resinLot2 = new MaterialReceived { Id = Guid.NewGuid(), MaterialType = resinLot1.MaterialType };
            var dyeLot = new MaterialReceived { Id = Guid.NewGuid(), MaterialType = "Dye-" + Guid.NewGuid() };
            // Both older usages start a day earlier and have no DateEnd. newResin's Date is the
            // end date the test expects openResin to get.
            var openResin = new MaterialUsage { Id = Guid.NewGuid(), MaterialReceived = resinLot1.Id, Date = DateTimeOffset.Now.AddDays(-1) };
            var openDye = new MaterialUsage { Id = Guid.NewGuid(), MaterialReceived = dyeLot.Id, Date = DateTimeOffset.Now.AddDays(-1) };
            var newResin = new MaterialUsage { Id = Guid.NewGuid(), MaterialReceived = resinLot2.Id, Date = DateTimeOffset.Now };
            _app.OnMain(async () =>
            {
                await _store.AddMaterialReceivedAsync(resinLot1);
                await _store.AddMaterialReceivedAsync(resinLot2);
                await _store.AddMaterialReceivedAsync(dyeLot);
                // The two open usages are stored before newResin, so it is newResin's add that
                // must end-date them.
                await _store.AddMaterialUsageAsync(openResin);
                await _store.AddMaterialUsageAsync(openDye);
                await _store.AddMaterialUsageAsync(newResin);
            });

            var resin = _app.OnMain(() => _store.GetMaterialUsageByIdAsync(openResin.Id.ToString()));
            var dye = _app.OnMain(() => _store.GetMaterialUsageByIdAsync(openDye.Id.ToString()));
            var added = _app.OnMain(() => _store.GetMaterialUsageByIdAsync(newResin.Id.ToString()));
            // openResin ends exactly at newResin's Date and is marked dirty for sync; openDye, of
            // another type, stays open, and the new usage is not closed by its own add.
            Assert.Equal(newResin.Date, resin.DateEnd);
            Assert.True(resin.isDirty);
            Assert.Null(dye.DateEnd);
            Assert.Null(added.DateEnd);
        }

        [Fact]
        public void DeleteMoldRecordsTheDeletionForSync()
        {
            var mold = new MoldTally { Id = Guid.NewGuid(), JobCardId = Guid.NewGuid() };
            _app.OnMain(() => _store.AddMoldItemAsync(mold));

            // DeleteMold returns the number of rows it removed: 1 the first time, 0 for the id
            // already gone.
            Assert.Equal(1, _app.OnMain(() => _store.DeleteMold(mold.Id.ToString())));
            Assert.Equal(0, _app.OnMain(() => _store.DeleteMold(mold.Id.ToString())));

            Assert.Null(_app.OnMain(() => _store.GetMoldItemAsync(mold.Id.ToString())));
            // Read straight from the app's connection: exactly one DeletedId row for the mold, so
            // the second delete recorded nothing; it names the MoldTally entity and is dirty, so a
            // sync sends it.
            var deleted = _app.OnMain(() => App.Database.getDatabase().Table<DeletedId>().Where(d => d.EntityId == mold.Id).ToListAsync());
            Assert.Equal("MoldTally", Assert.Single(deleted).Entity);
            Assert.True(deleted.Single().isDirty);
        }

        // J25: the WIP footage of a shift counts its job card's unaccepted molds only.
        [Fact]
        public void WipFootageCountsTheShiftsJobCardOnly()
        {
            var shift = new Shift { Id = Guid.NewGuid(), JobCardId = Guid.NewGuid(), Date = new DateTime(2001, 1, 1) };
            var pipe = new Pipe { Id = Guid.NewGuid(), CurrentLength = 40.5m };
            var otherPipe = new Pipe { Id = Guid.NewGuid(), CurrentLength = 38m };
            _app.OnMain(async () =>
            {
                await App.Database.getDatabase().InsertOrReplaceAsync(shift);
                await App.Database.getDatabase().InsertOrReplaceAsync(pipe);
                await App.Database.getDatabase().InsertOrReplaceAsync(otherPipe);
                // The first mold is on the shift's job card with the 40.5 pipe; the second is on a
                // random job card with the 38 pipe, so 40.5 rather than 78.5 shows the other card
                // is left out.
                await _store.AddMoldItemAsync(new MoldTally { Id = Guid.NewGuid(), JobCardId = shift.JobCardId, PipeId = pipe.Id });
                await _store.AddMoldItemAsync(new MoldTally { Id = Guid.NewGuid(), JobCardId = Guid.NewGuid(), PipeId = otherPipe.Id });
            });

            Assert.Equal(40.5m, _app.OnMain(() => _store.WIPFootage(shift.Id.ToString())));
        }

        [Fact]
        public void NextProductionNumberFollowsTheJobCardsHighest()
        {
            var jobCard = Guid.NewGuid();
            // A job card with no molds yet starts at 1.
            Assert.Equal(1, _app.OnMain(() => _store.GetNextProdNumber(jobCard.ToString())));

            _app.OnMain(async () =>
            {
                // Numbers 7 and 3 on this card and 40 on another: 8 is this card's highest plus
                // one, not the count plus one (3) nor the overall highest plus one (41).
                await _store.AddMoldItemAsync(new MoldTally { Id = Guid.NewGuid(), JobCardId = jobCard, ProdSeriesNo = 7 });
                await _store.AddMoldItemAsync(new MoldTally { Id = Guid.NewGuid(), JobCardId = jobCard, ProdSeriesNo = 3 });
                await _store.AddMoldItemAsync(new MoldTally { Id = Guid.NewGuid(), JobCardId = Guid.NewGuid(), ProdSeriesNo = 40 });
            });

            Assert.Equal(8, _app.OnMain(() => _store.GetNextProdNumber(jobCard.ToString())));
        }
    }
}
