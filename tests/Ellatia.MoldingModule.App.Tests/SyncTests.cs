using System;
using System.Text.Json.Nodes;
using Ellatia.MoldingModule.App.Models;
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
    }
}
