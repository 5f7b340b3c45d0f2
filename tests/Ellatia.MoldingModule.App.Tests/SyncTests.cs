using System;
using System.Text.Json.Nodes;
using Ellatia.MoldingModule.App.Models;
using Ellatia.MoldingModule.App.Services;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    [Collection(AppCollection.Name)]
    public class SyncTests
    {
        readonly AppFixture _app;

        public SyncTests(AppFixture app)
        {
            _app = app;
        }

        // J33: a dirty row goes up on the next Sync2 and comes back clean; a row that another
        // tablet put on the server comes down.
        [Fact]
        public void Sync2SendsDirtyRowsAndBringsChangesDown()
        {
            var mine = new Shift { Id = Guid.NewGuid(), Action = "Inbound", ShiftDayNight = "Day", Date = DateTime.Today, isActive = true, isDirty = true };
            var theirs = Guid.NewGuid();
            _app.Store.Put("Shifts", new JsonObject { ["Id"] = theirs.ToString(), ["Action"] = "Molding", ["ShiftDayNight"] = "Night", ["Date"] = "2026-01-05T00:00:00", ["isActive"] = true });

            _app.OnMain(() => App.Database.getDatabase().InsertAsync(mine));
            _app.OnMain(() => App.DC.Sync2());

            Assert.Equal("Inbound", (string)_app.Store.Find("Shifts", mine.Id.ToString())["Action"]);
            Assert.False(_app.OnMain(() => App.Database.getDatabase().FindAsync<Shift>(mine.Id)).isDirty);
            Assert.Equal("Molding", _app.OnMain(() => App.Database.getDatabase().FindAsync<Shift>(theirs)).Action);
        }

        // J33: a job card request that fails reports the failure and keeps the local job cards.
        [Fact]
        public void FailedJobCardRequestKeepsTheJobCards()
        {
            var before = _app.OnMain(() => App.DC.getJobCards());
            var url = DataConnection.JobCardsUrl;
            DataConnection.JobCardsUrl = DataConnection.host + "/sync/missing";
            try
            {
                Assert.ThrowsAny<Exception>(() => _app.OnMain(() => App.DC.getJobCards()));
            }
            finally
            {
                DataConnection.JobCardsUrl = url;
            }

            Assert.True(before > 0);
            Assert.Equal(before, _app.OnMain(() => App.Database.getDatabase().Table<Jobcard>().CountAsync()));
        }

        // J33: a dirty photo whose file is gone still goes up and comes back clean, so it blocks
        // no later photo sync.
        [Fact]
        public void PhotoWhoseFileIsGoneStillSyncs()
        {
            var photo = new InboundPhoto { Id = Guid.NewGuid(), PipeId = Guid.NewGuid(), localPath = "/nonexistent/photo.jpg", CreatedOn = new DateTimeOffset(2001, 1, 1, 0, 0, 0, TimeSpan.Zero), isDirty = true };
            _app.OnMain(() => App.Database.getDatabase().InsertAsync(photo));

            _app.OnMain(() => App.DC.PostPhotos());

            Assert.NotNull(_app.Store.Find("Photos", photo.Id.ToString()));
            Assert.False(_app.OnMain(() => App.Database.getDatabase().FindAsync<InboundPhoto>(photo.Id)).isDirty);
        }
    }
}
