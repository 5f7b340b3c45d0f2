using Ellatia.MoldingModule.App.Views;
using Xunit;

namespace Ellatia.MoldingModule.App.Tests
{
    [Collection(AppCollection.Name)]
    public class StartTests
    {
        readonly AppFixture _app;

        public StartTests(AppFixture app)
        {
            _app = app;
        }

        // J01: the app opens on the login page, with the PIN entry and the login button, and
        // without an error.
        [Fact]
        public void OpensOnTheLoginPage()
        {
            Assert.Empty(_app.StartErrors);
            Assert.IsType<LoginPage>(_app.StartPage);
            Assert.Contains("--- //LoginPage ---", _app.StartScreen);
            Assert.Matches(@"\[\d+\] entry ""PIN""", _app.StartScreen);
            Assert.Matches(@"\[\d+\] button: Login", _app.StartScreen);
        }
    }
}
