using Ellatia.MoldingModule.App.Views;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    [Collection(AppCollection.Name)]
    public class StartTests
    {
        readonly TextDevice _device;

        public StartTests(AppFixture app)
        {
            _device = app.Device;
        }

        // J01: the app opens on the login page, with the PIN entry and the login button.
        [Fact]
        public void OpensOnTheLoginPage()
        {
            var screen = _device.Screen();

            Assert.Contains("--- //LoginPage ---", screen);
            Assert.IsType<LoginPage>(_device.CurrentPage);
            Assert.IsType<Xamarin.Forms.Entry>(_device.Targets[_device.Find("PIN") - 1].Element);
            Assert.IsType<Xamarin.Forms.Button>(_device.Targets[_device.Find("Login") - 1].Element);
        }
    }
}
