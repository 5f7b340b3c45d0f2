using Ellatia.MoldingModule.App.Views;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    [Collection(AppCollection.Name)]
    public class LoginTests
    {
        readonly AppFixture _app;

        public LoginTests(AppFixture app)
        {
            _app = app;
        }

        // J02: an empty PIN and an unknown PIN are refused; a seeded PIN syncs the users down
        // and opens the active shifts.
        [Fact]
        public void LogsInWithASeededPin()
        {
            var device = _app.Device;
            device.Go("//LoginPage");

            device.Tap(device.Find("Login"));
            ShiftsForJobs.WaitFor(_app, "Must Enter Pin");

            device.Type(device.Find("PIN"), "9999");
            device.Tap(device.Find("Login"));
            ShiftsForJobs.WaitFor(_app, "User not found");

            device.Type(device.Find("PIN"), "2222");
            device.Tap(device.Find("Login"));
            ShiftsForJobs.WaitForPage<ActiveShiftsPage>(_app);
            Assert.Equal("ben.carter@plant.example", App.UserId);
        }
    }
}
