/*
 * Code-behind for a Xamarin.Forms content view whose layout is compiled from its XAML at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Ellatia.MoldingModule.App.Views.LoginScreenWithFingerprint.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentView
    {
        public LoginView()
        {
            // Loads the XAML-declared layout, so named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
